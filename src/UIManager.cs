/*
 * Holds the scene's UI panel references and exposes them through a static instance set in Start.
 * Besides show/hide helpers, it runs two server round trips as coroutines. Each shows the wait
 * panel and posts the action, locale, credentials, shard and item type to the web API, then hides
 * the wait panel. The JSON reply goes to the item details or market sell panel, to a re-login
 * prompt on an expired token, or to an error popup. The inventory button opens the inventory
 * directly, or starts a forced sync behind the wait panel when offline or unsynced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using SimpleJSON;

public class UIManager : MonoBehaviour
{
    public GameObject infoPanel;
    public GameObject menuPanel;
    public GameObject menuBackgroundPanel;
    public GameObject goalPanel;
    public GameObject promotionCounter;

    public GameObject buyPanel;
    public GameObject invPanel;

    public GameObject levelupPanel;
    public GameObject popupPanel;
    public GameObject waitPanel;
    
    //Login UI
    public GameObject loginPanel;
    public GameObject registerPanel;
    public GameObject loadingPanel;
    public GameObject cloudLoadPanel;
    public GameObject itemDropPanel;
    public GameObject chestUnlockPanel;
    //Extra Items (notifications and such)
    public ItemDetailsPanel itemDetailsPanel;
    public ShopPanel shopPanel;
    public MarketSellPanel marketSellPanel;
    public LanguageButton languagePanel;
    public GameObject turboUpsellPanel;

    //Options panel
    public GameObject optionsPanel;
    //Dev info
    public GameObject buildNumber;

    public Canvas canvas;

    public GameObject gifPanel;
    public GameObject gifPanelCaptionTool;
    public GameObject ratePanel;

    /// <summary>
    /// Set in Start, so anything reading it before this component has started gets null.
    /// </summary>
    public static UIManager instance;

    public UIManager()
    {

    } //UIManager

    void Start()
    {
        instance = this;
        buildNumber.SetActive(false);
    } //Start

    void Update()
    {
    } //Update
    
    /// <summary>
    /// Disabling also hides the buy and inventory panels, but enabling leaves them alone. The four
    /// core panels always follow the flag.
    /// </summary>
    public void ToggleGameUI(bool enabled)
    {
        if (!enabled)
        {
            buyPanel.SetActive(enabled);
            invPanel.SetActive(enabled);            
        }
        infoPanel.SetActive(enabled);
        menuPanel.SetActive(enabled);
        goalPanel.SetActive(enabled);
        promotionCounter.SetActive(enabled);

    }
    
    /// <summary>
    /// True while the register, login, wait or GIF caption panel is visible.
    /// </summary>
    public bool IsModalPageShown()
    {
        return (registerPanel.activeSelf || loginPanel.activeSelf || waitPanel.activeSelf || gifPanelCaptionTool.activeSelf);
    }

    public void ToggleWaitPanel(bool enabled)
    {
        waitPanel.SetActive(enabled);
    }

    //Terrible effort to sort of unify the way info gets to the player
	public void popupAlert(string popupText)
	{
        popupPanel.SetActive(true);
        popupPanel.GetComponent<PopupInfoPanel>().Popup(popupText);
	} //popupAlert
    
	public void showLegalPage()
	{
		Application.OpenURL("http://gamestudio.example/sitelicense.php");
	}

    //used in several places to toggle the item details panel - for keyboard controls
    public void ToggleItemDetailsPanel()
    {
        // Works as a toggle. An open panel is hidden; otherwise the panel opens for the inventory
        // item type clicked last, which starts a server query.
        if (itemDetailsPanel.gameObject.activeSelf)
        {
             itemDetailsPanel.gameObject.SetActive(false);
        }
        else
        {
            ShowItemDetailsPanel(InventoryItemButton.lastClickedInventoryItemButtonTypeID);
        }
    }
    
    //shows the item details panel and server queried to get the information needed for it
    public void ShowItemDetailsPanel(int itemType)
    {
        // The wait panel stays up until the coroutine's request completes, after which it is
        // hidden on every path.
        waitPanel.SetActive(true);
        StartCoroutine(GetItemDetailsInformationAndShowDetailsPanel(itemType));
    }

    //callback from querying the server with command getItemDetailsInformation to show the details panel
    IEnumerator GetItemDetailsInformationAndShowDetailsPanel(int itemType)
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "getItemDetailsInformation");
        // The server receives the locale with a ".utf8" suffix, e.g. "de_DE.utf8".
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);
        form.AddField("itemType", itemType);
        WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
        // Suspends the coroutine until the request finishes, without blocking frames.
        yield return request;

        waitPanel.SetActive(false);

        //Check for network errors
        if (!string.IsNullOrEmpty(request.error))
        {
            // Transport failures are reported here and never reach JSON parsing.
            instance.popupAlert(S._("Error communicating with server!") + "\n\n" + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
        }
        else
        {
            //Parse the results
            try
            {
                JSONNode resultJson = JSON.Parse(request.text);

                //Check for success
                if (resultJson["success"].AsBool == true)
                {
                    //Initialize the item details panel to show for the chosen item, and pass along all the player-specific values
                    itemDetailsPanel.ShowForItemType(itemType, resultJson["playerScrapCount"].AsFloat, resultJson["scrapLowestBuyPrice"]["price"].AsFloat, resultJson["quantityInInventory"].AsInt, resultJson["convertToScrapValue"].AsInt, resultJson["comradeCashValue"].AsInt, (string)resultJson["useLabelString"], (string)resultJson["useButtonText"], (string)resultJson["customDescription"], resultJson["playerComradeCash"].AsInt);
                    // After a successful reply the game also attempts to go online.
                    GameManager.getInstance().attemptGoOnline();
                }
                else if ((string)resultJson["errorCode"] == "BAD_TOKEN")
                {
                    instance.popupAlert(S._("Your login credentials have expired.  Please log in again."));
                    // Game UI, including the buy and inventory panels, is hidden before the login
                    // panel appears.
                    instance.ToggleGameUI(false);
                    instance.loginPanel.SetActive(true);
                }
                else
                {
                    instance.popupAlert("Error during get item details information:\n\n" + (string)resultJson["error"]);
                }
            }
            catch (Exception e)
            {
                // Any exception in the block, including one thrown while filling the panel, is
                // reported as a parse failure along with the raw server text.
                Debug.Log("Caught exception: " + e.Message);
                instance.popupAlert(S._("Error communicating with server!") + "\n\nCould not parse JSON.  " + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
            } //catch
        } //else
    }

    /// <summary>
    /// The item type comes from the details panel's current item, so the sell panel is built for
    /// whatever that panel last showed.
    /// </summary>
    public void ShowMarketSellPanel()
    {
        //Get the id of the currently selected item
        int chosenItemType = itemDetailsPanel.getCurrentItemTypeID();

        waitPanel.SetActive(true);
        StartCoroutine(GetMarketInformationAndShowSellPanel(chosenItemType));
    }

    //callback from querying the server with command getMySaleListings to show the market sell panel
    IEnumerator GetMarketInformationAndShowSellPanel(int itemType)
    {
        // Same request shape as the details query; only the action name differs.
        WWWForm form = new WWWForm();
        form.AddField("action", "getMySaleListings");
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);
        form.AddField("itemType", itemType);
        WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
        yield return request;

        waitPanel.SetActive(false);

        //Check for network errors
        if (!string.IsNullOrEmpty(request.error))
        {
            instance.popupAlert(S._("Error communicating with server!") + "\n\n" + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
        }
        else
        {
            //Parse the results
            try
            {
                JSONNode resultJson = JSON.Parse(request.text);

                //Check for success
                if (resultJson["success"].AsBool == true)
                {
                    //Initialize the market sell panel for the chosen item, and pass along the player's listings
                    marketSellPanel.showPanel(itemType, resultJson["quantityInInventory"].AsInt, resultJson["listings"].AsArray);
                    GameManager.getInstance().attemptGoOnline();
                }
                else if ((string)resultJson["errorCode"] == "BAD_TOKEN")
                {
                    instance.popupAlert(S._("Your login credentials have expired.  Please log in again."));
                    instance.ToggleGameUI(false);
                    instance.loginPanel.SetActive(true);
                }
                else
                {
                    instance.popupAlert("Error during get item market sell information:\n\n" + (string)resultJson["error"]);
                }
            }
            catch (Exception e)
            {
                Debug.Log("Caught exception: " + e.Message);
                instance.popupAlert(S._("Error communicating with server!") + "\n\nCould not parse JSON.  " + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
            } //catch
        } //else
    }
 
    /// <summary>
    /// The inventory opens directly only when the game is online and already synced. Otherwise the
    /// wait panel shows and a forced sync is started with 0.
    /// </summary>
    public void InventoryMenuButtonClicked()
    {
        if (!GameManager.getInstance().getOffline() && InventoryManager.GetInstance().isSyncedWithServer())
        {
            menuPanel.SetActive(false);
            // The menu closes and the inventory panel's visibility toggles; the item text is
            // refreshed every time.
            invPanel.GetComponent<VisibilityToggle>().ToggleVis();
            invPanel.GetComponentInChildren<InventoryWindow>().RefreshItemText();
        }
        else
        {
            waitPanel.SetActive(true);
            InventoryManager.GetInstance().SyncInventoryWithServerForced(0);
        }
    }
}
