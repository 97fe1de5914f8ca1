/*
 * Fetches the offers to show from the web API and rebuilds this list as one prefab entry per
 * offer. PopulatePackList starts the coroutine, which shows a wait panel during the POST request
 * and clears the old entries. It then builds new entries, sends the player back to login on an
 * expired token, or shows an alert. An exception while parsing or filling entries is caught and
 * reported with the raw response text.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;

using UnityEngine.EventSystems;
using SimpleJSON;

public class ComradeCashPackList : MonoBehaviour {

	public GameObject packOfferPrefab;

	public void PopulatePackList() {
        StartCoroutine(GetOffersAction());
    }

    IEnumerator GetOffersAction() {
        UIManager.instance.ToggleWaitPanel(true);

        WWWForm form = new WWWForm();
        form.AddField("action", "getOffersToShowPlayerIngame");
        // The locale sent is whatever S.GetLocale returns, with .utf8 appended.
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);
        form.AddField("currency", "USD");
        form.AddField("platform", "unknown");

        // Passing a form makes WWW send a POST, and the coroutine resumes at the yield once the
        // request has finished.
        WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);

        // Wait for request to complete.
        yield return request;

        // The panel is hidden and the old entries cleared before the error check, so a failed
        // request leaves the list empty.
        UIManager.instance.ToggleWaitPanel(false);

        // Clear the pack items.
        clearPacksItems();

        // Halt the function if there is an error.
        if (!string.IsNullOrEmpty(request.error)) {
            UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\n" + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
            yield break;
        }

        try {
            JSONNode resultJson = JSON.Parse(request.text);

            // Report message if not successful.
            if (resultJson["success"].AsBool) {

                // Create the prefab objects for each pack returned.
                foreach (JSONNode packJSON in resultJson["offers"].AsArray) {
                    GameObject packItem = GameObject.Instantiate(this.packOfferPrefab) as GameObject;
                    packItem.transform.name = packJSON["offerID"];

                    // Get text meshes.
                    Text displayText = packItem.transform.FindChild("DisplayText").GetComponent<Text>();
                    // If the prefab lacks either named child, FindChild returns null, and the
                    // resulting exception lands in the catch below.
                    Text purchaseText = packItem.transform.FindChild("Purchase Button").GetComponentInChildren<Text>();
                    
                    // Set the text values.
                    displayText.text = packJSON["comradeCashString"];
                    purchaseText.text = packJSON["costString"];
                    
                    // Set this object as a child of the list.
                    packItem.transform.SetParent(this.transform, false);
                }

            } else if ((string)resultJson["errorCode"] == "BAD_TOKEN") {
                UIManager.instance.popupAlert(S._("Your login credentials have expired.  Please log in again."));
                // An expired token hides the game UI and reopens the login panel.
                UIManager.instance.ToggleGameUI(false);
                UIManager.instance.loginPanel.SetActive(true);
            } else {
                UIManager.instance.popupAlert("Error during get item market sell information:\n\n" + (string)resultJson["error"]);
            }
        } catch (System.Exception e) {
            UIManager.instance.ToggleWaitPanel(false);
            Debug.Log("Caught exception: " + e.Message);
            UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\nCould not parse JSON.  " + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
        }
    }

    /// <summary>
    /// Destroy takes effect only at the end of the frame, so removed entries still count as
    /// children until then.
    /// </summary>
    void clearPacksItems() {
        // Destroy the items as needed, clearing out the old packs.  Go backwards because it's cleaner.
        for (int i = this.transform.childCount - 1; i >= 0; i--) {
            Destroy(this.transform.GetChild(i).gameObject);
        }
    }
}
