/*
 * Links a web-player build to the hosting portal's JavaScript API and forwards statistics to it.
 * Start checks the page host and, on a match, calls Connect. Connect asks the page to call
 * OnKongregateAPILoaded on this object's name. That callback fills the static user fields and sets
 * Connected, which Submit checks before it sends anything.
 */
using UnityEngine;

public class KongregateAPI : MonoBehaviour {
    /// <summary>
    /// Start overwrites this through determineIfKongregate, so its starting value has no effect
    /// once an instance has started.
    /// </summary>
    public static bool kongregateBuild = true;
    public static bool Connected { get; private set; }
    public static int UserId { get; private set; }
    public static string Username { get; private set; }
    public static string GameAuthToken { get; private set; }

    void Start() {
        determineIfKongregate();
        if (kongregateBuild) {
            Connect();
        }
    }

    public void Connect() {
        if (!Connected) {
            // The script does nothing when the page lacks the support object; the reply is sent to
            // this GameObject by name, so renaming the object stops the callback from arriving.
            Application.ExternalEval(
                "if(typeof(kongregateUnitySupport) != 'undefined') {" +
                    "kongregateUnitySupport.initAPI('" + gameObject.name + "', 'OnKongregateAPILoaded');" +
                "}"
            );
        } else {
            Debug.LogWarning("You are attempting to connect to Kongregate's API multiple times. You only need to connect once.");
        }
    }

    private void determineIfKongregate() {
        kongregateBuild = false;
        if (Application.isWebPlayer) {
            string host = Application.webSecurityHostUrl;
            // Case-insensitive substring match, so any host containing the portal domain counts.
            if (host.ToLower().Contains("kongregate.com")) {
                kongregateBuild = true;
            }
        }
    }

    //statistics
    public static void Submit(string statisticName, int value) {
        if (!kongregateBuild)//not in kongregate portal
            return;
        
        if (Connected) {
            Application.ExternalCall("kongregate.stats.submit", statisticName, value);
        } else {
            Debug.LogWarning("You are attempting to submit a statistic without being connected to Kongregate's API. Connect first, then submit.");
        }
    }

    private void OnKongregateAPILoaded(string userInfoString) {
        Connected = true;
        // Expects "id|name|token"; a non-numeric ID or fewer than three parts throws after
        // Connected is already set.
        string[] userInfoParams = userInfoString.Split('|');
        UserId = System.Convert.ToInt32(userInfoParams[0]);
        Username = userInfoParams[1];
        GameAuthToken = userInfoParams[2];
    }
}
