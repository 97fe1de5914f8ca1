/*
 * Sends a one-off stat flag to the web API from a temporary GameObject that hosts the request
 * coroutine and destroys itself when the request finishes.
 */
using SimpleJSON;
using System.Collections;
using UnityEngine;

public class Stats : MonoBehaviour
{
    public static void RecordStat(string statText)
    {
        // A new host object is made per call, so the caller needs no MonoBehaviour and several
        // stats can be in flight at once.
        GameObject gameObject = new GameObject("stats instance");
        Stats stat = gameObject.AddComponent<Stats>();
        stat.StartCoroutine(stat.DoRecordStat(statText));
    }

    private IEnumerator DoRecordStat(string statText)
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "addStat");
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);
        form.AddField("flag", statText);

        WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
        yield return request;
        // On a network error the host object is removed and nothing else happens.
        if (!string.IsNullOrEmpty(request.error))
        {
            Destroy(this.gameObject);
            yield break;
        }

        // only get here if www had a good connection
        try
        {
            JSONNode resultJson = JSON.Parse(request.text);
            // A reply without success changes nothing; only success puts the game online.
            if (resultJson["success"].AsBool == true)
            {
                GameManager.getInstance().attemptGoOnline();
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("Caught exception: " + e.Message);
        }

        Destroy(this.gameObject);
    }
}
