/* Description:
 * 
 * Holds a single item from the market list entries and handles buttons related to this entry.
 * 
 * */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class MarketListingEntry : MonoBehaviour
{
    /// <summary>
    /// These three values are sent as given in the delist request built by RequestDelist.
    /// </summary>
    public float salePriceScrap;
    public int quantity;
    public int itemType;

    void Start()
    {
        

    }

    void Update()
    {

    }

    /// <summary>
    /// Opens the wait panel, then sends the request. Each failure path in RequestDelist closes the
    /// panel, while the success path leaves it open and calls ShowMarketSellPanel.
    /// </summary>
    public void Delist()
    {
        // Call the server
        UIManager.instance.ToggleWaitPanel(true);
        StartCoroutine(RequestDelist());
    }

    IEnumerator RequestDelist()
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "unlistItemsForSale");
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);
        form.AddField("itemType", itemType);
        form.AddField("quantity", quantity);
        form.AddField("salePrice", salePriceScrap.ToString());

        WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
        // Yielding the WWW suspends the coroutine until the request completes.
        yield return request;

        // handle the server's replies
        if (!string.IsNullOrEmpty(request.error))
        {
            // The request itself failed, so no JSON is read.
            UIManager.instance.ToggleWaitPanel(false);
            UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\n" +
                    S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
        }
        else
        {
            try
            {
                // The try also covers the success-path calls, so an exception from any of them
                // shows the could-not-parse message with the raw server text.
                SimpleJSON.JSONNode resultJson = SimpleJSON.JSON.Parse(request.text);
                if (resultJson["success"].AsBool)
                {
                    UIManager.instance.ShowMarketSellPanel();
                    InventoryManager.GetInstance().SyncInventoryWithServer(); // Causes reload/redraw of inventory.
                    GameManager.getInstance().attemptGoOnline();
                }
                else
                {
                    UIManager.instance.ToggleWaitPanel(false); // Must close wait panel as replies from here don't trigger 'reload market' panel redraw
                    // A BAD_TOKEN reply hides the game UI and opens the login panel after the
                    // alert. Any other errorCode shows the server's error text.
                    if ((string)resultJson["errorCode"] == "BAD_TOKEN")
                    {
                        UIManager.instance.popupAlert(S._("Your login credentials have expired.  Please log in again."));
                        UIManager.instance.ToggleGameUI(false);
                        UIManager.instance.loginPanel.SetActive(true);
                    }
                    else
                    {
                        UIManager.instance.popupAlert("Error during get item market sell information:\n\n" + (string)resultJson["error"]);
                    }
                }
            }
            catch (System.Exception e)
            {
                UIManager.instance.ToggleWaitPanel(false);
                Debug.Log("Caught exception: " + e.Message);
                UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\nCould not parse JSON.  " +
                     S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
            }
        }
        
    }

}
