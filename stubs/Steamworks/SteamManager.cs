// Stand-in for Steamworks.NET's sample SteamManager script (global namespace), which starts the
// Steam API and pumps its callbacks each frame. Reading Initialized makes the one SteamManager
// object if there is none, as the sample does; the stand-in client runs with the desktop players
// and the editor only, and its Update delivers the callbacks queued by the Steamworks stand-in.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;
    private bool m_bInitialized;

    private static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new GameObject("SteamManager").AddComponent<SteamManager>();
                RuntimePlatform p = Application.platform;
                s_instance.m_bInitialized = p == RuntimePlatform.WindowsPlayer || p == RuntimePlatform.OSXPlayer || p == RuntimePlatform.LinuxPlayer
                    || p == RuntimePlatform.WindowsEditor || p == RuntimePlatform.OSXEditor || p == RuntimePlatform.LinuxEditor;
            }
            return s_instance;
        }
    }

    public static bool Initialized
    {
        get { return Instance.m_bInitialized; }
    }

    private void Update()
    {
        if (!m_bInitialized)
        {
            return;
        }
        Steamworks.SteamCallbacks.Run();
    }
}
