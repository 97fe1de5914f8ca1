// Stand-in for Steamworks.NET's sample SteamManager script (global namespace), which starts the
// Steam API and pumps its callbacks each frame. Reading Initialized makes the one SteamManager
// object if there is none, as the sample does; the stand-in client is always running, so it
// starts initialised, and its Update delivers the callbacks queued by the Steamworks stand-in.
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
                s_instance.m_bInitialized = true;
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
