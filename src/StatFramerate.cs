/*
 * Reports the current frame rate and platform to the web API once a minute for as long as the
 * coroutine runs, and uses each reply to set the game online or offline.
 */
using SimpleJSON;
using System.Collections;
using UnityEngine;

public class StatFramerate : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(PeriodicStats());
    }

    private IEnumerator PeriodicStats()
    {
        while(true)
        {
            // The first report is sent only after a full minute.
            yield return new WaitForSeconds(60);

            WWWForm form = new WWWForm();
            form.AddField("action", "addStatPoint");
            form.AddField("locale", S.GetLocale() + ".utf8");
            form.AddField("userID", GameManager.getInstance().userID);
            form.AddField("token", GameManager.getInstance().authToken);
            form.AddField("shardID", GameManager.getInstance().shardID);
            BuildNumber buildNumber = FindObjectOfType<BuildNumber>();
            // The build number is sent only when a BuildNumber object exists in the scene.
            if (buildNumber)
            {
                form.AddField("buildNum", buildNumber.buildcount);
            }
            // Instantaneous rate from the smoothed frame time; for example, 0.02 seconds gives 50
            // fps.
            form.AddField("fps", (1.0f / Time.smoothDeltaTime).ToString());
            form.AddField("platform", Application.platform.ToString());

            WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
            yield return request;
            if (!string.IsNullOrEmpty(request.error))
            {
                // Network errors are ignored silently and the loop waits for the next minute.
                continue;
            }

            // only get here if www had a good connection
            try
            {
                JSONNode resultJson = JSON.Parse(request.text);
                bool success = resultJson["success"].AsBool;
                // Unlike the other stat calls, a reply without success sets the game offline.
                if (success)
                {
                    GameManager.getInstance().attemptGoOnline();
                }
                else
                {
                    GameManager.getInstance().goOffline();
                }
            }
            catch (System.Exception e)
            {
                Debug.Log("Caught exception: " + e.Message);
            }
        }
    }
}
