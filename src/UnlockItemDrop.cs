/*
 * Polls a web API every three minutes to ask whether the user may receive an item drop, and shows
 * a menu button when the server says yes. BeginCheckUnlock starts the polling coroutine; each pass
 * posts a form with locale, user, token and shard, then waits checkUnlockInterval seconds. A
 * transport error or an unparsable reply shows an alert and switches the game offline, after which
 * passes skip the request until the game is online again. DoItemDrop hides the button and posts a
 * second request; a successful reply carries an item type and ID, which are revealed in the item
 * drop panel and added to the inventory.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;

public class UnlockItemDrop:MonoBehaviour
{
    /// <summary>
    /// Set in Start to the most recently started component, so other scripts can reach it; it is
    /// null before any Start runs.
    /// </summary>
    public static UnlockItemDrop instance;
    /// <summary>
    /// Seconds between availability requests; 180 gives one request every three minutes while
    /// online.
    /// </summary>
    float checkUnlockInterval = 180.0f;

    //checking this to avoid a perpetual loop in case of failures
    bool currentlyCheckingForItemDrops = false;

    /// <summary>
    /// Both UI references are written only when a drop succeeds, to show the revealed item's sprite
    /// and localized name.
    /// </summary>
    public UnityEngine.UI.Image unlockImage;
    public UnityEngine.UI.Text unlockItemName;

    // Start is called before the first frame update
    void Start()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void BeginCheckUnlock()
    {
        // The flag is only ever set to true in this class, so later calls are ignored and at most
        // one polling loop runs per component.
        if (!currentlyCheckingForItemDrops)
        {
            currentlyCheckingForItemDrops = true;
            StartCoroutine(CheckDropAvailable());
        }
    }

    /// <summary>
    /// Runs for the component's lifetime; each pass either skips the request when offline or sends
    /// one and handles the reply, then waits the interval, so failures do not turn into tight
    /// retries.
    /// </summary>
    IEnumerator CheckDropAvailable()
    {
        while (true)
        {
            //if there's not a network connection, don't bother trying to check if you can do an item drop
            if (!GameManager.getInstance().getOffline())
            {
                WWWForm form = new WWWForm();
                form.AddField("action", "canReceiveDrop");
                // The locale gets a .utf8 suffix, so a locale string L is sent as L.utf8.
                form.AddField("locale", S.GetLocale() + ".utf8");
                form.AddField("userID", GameManager.getInstance().userID);
                form.AddField("token", GameManager.getInstance().authToken);
                form.AddField("shardID", GameManager.getInstance().shardID);

                WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);

                // Suspends the coroutine until the request finishes, so error and text are read
                // only once it is done.
                yield return request;

                if (!string.IsNullOrEmpty(request.error))
                {
                    UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\n" + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
                    // Going offline makes later passes skip the request, so an unreachable server
                    // does not raise an alert every interval.
                    GameManager.getInstance().goOffline();
                }
                else
                {
                    try
                    {
                        var resultJson = SimpleJSON.JSON.Parse(request.text);
                        // A reply with canReceiveDrop false is silently ignored, leaving the
                        // button as it was.
                        if (resultJson["success"].AsBool)
                        {
                            if (resultJson["canReceiveDrop"].AsBool)
                            {
                                // Showing the button is the only effect of a positive reply; the
                                // drop itself waits for DoItemDrop.
                                MainMenuButtonToggler.instance.ShowMenuButton("MenuButton Item Drop");
                            }
                        }
                        else
                        {
                            // A server-reported failure alerts but does not go offline, so the
                            // next pass asks again.
                            UIManager.instance.popupAlert("Error during item drop:\n\n" + (string)resultJson["error"]);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Caught exception: " + e.Message);
                        UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\nCould not parse JSON.  " + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
                        // Any exception thrown in the try block lands here, not only parse errors,
                        // and switches the game offline.
                        GameManager.getInstance().goOffline();
                    }

                }
            }
            // Offline passes also wait and loop, so checking resumes by itself once the game is
            // online.
            yield return new WaitForSeconds(checkUnlockInterval);
        }
    }

    public void DoItemDrop()
    {
        // Hiding the button first stops a second drop from starting while this one is in flight;
        // it reappears only after a later positive check.
        MainMenuButtonToggler.instance.HideMenuButton("MenuButton Item Drop");
        StartCoroutine(DoItemDropRoutine());
    }

    IEnumerator DoItemDropRoutine()
    {
        // The wait panel covers the request and is removed as soon as it completes, before the
        // reply is examined.
        UIManager.instance.ToggleWaitPanel(true);

        WWWForm form = new WWWForm();
        form.AddField("action", "executeItemDrop");
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);

        WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);

        yield return request;

        UIManager.instance.ToggleWaitPanel(false);
        // Zero means no item; both stay zero on any error, which skips the reveal below.
        int newItemType = 0;
        int newItemID = 0;

        if (!string.IsNullOrEmpty(request.error))
        {
            UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\n" + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
        }
        else
        {
            try
            {
                var resultJson = SimpleJSON.JSON.Parse(request.text);
                if (resultJson["success"].AsBool)
                {
                    newItemType = resultJson["itemType"].AsInt;
                    newItemID = resultJson["itemID"].AsInt;

                    // After a successful reply the game is asked to try going online; unlike the
                    // polling loop, this path never goes offline.
                    GameManager.getInstance().attemptGoOnline();
                }
                else
                {
                    UIManager.instance.popupAlert("Error during item drop:\n\n" + (string)resultJson["error"]);
                }
            }
            catch (Exception e)
            {
                Debug.Log("Caught exception: " + e.Message);
                UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\nCould not parse JSON.  " + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
            }
        }

        // Both values must be nonzero, so a reply with a zero type or ID is treated as no item.
        if (newItemType != 0 && newItemID != 0)
        {
            //find and set the vis toggle component on the item drop panel
            VisibilityToggle itemDropPanelVis = UIManager.instance.itemDropPanel.GetComponent<VisibilityToggle>();
            //make it active
            itemDropPanelVis.ToggleVis();
            //and make it start the animation
            unlockImage.sprite = InventoryManager.GetInstance().getPreviewImage(newItemType);
            // The type drives the image and the localized name; the ID is only passed on to the
            // inventory.
            unlockItemName.text = S._(InventoryManager.GetInstance().getName(newItemType));
            Animator unlockAnimator = UIManager.instance.itemDropPanel.GetComponentInChildren<Animator>();
            // Layer -1 lets the state be found on any layer, and normalized time 0 restarts the
            // reveal from its start even if it played before.
            unlockAnimator.Play("mysteryItemReveal", -1, 0.0f);

            // The stored inventory is updated first, because the window below is rebuilt from that
            // stored data.
            InventoryManager.GetInstance().AddToInventory(newItemID, newItemType);

            InventoryWindow.GetInstance().refreshInventoryWindowFromStoredInventory();
        }
    }
}
