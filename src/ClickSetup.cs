/*
 * Fetches pages of shop listings from the web API, fills a grid with buttons, and drives the drag,
 * purchase and click behaviour of shop entries. In Start, ShopPanel works out how many entries fit
 * on a page. A category click resets the offset, highlights that category's button and calls
 * LoadShopPage. LoadShopPage's coroutine posts the request, clears the grid and builds one prefab
 * per item, with optional '<' and '>' entries around them. Those entries carry ShopItemButton
 * flags, whose click handler calls back into PrevPage or NextPage through UIManager. ShopItem
 * forwards an entry's pointer events to its grandparent and either spends national spirit or
 * starts cursor placement. GetBuyItemText builds the entry label, and ShopItemText reuses it when
 * asked to retranslate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SimpleJSON;

public class ShopPanel : MonoBehaviour
{
    /// <summary>
    /// The member name is sent to the server through ToString as the "category" field, so renaming
    /// a member changes what is requested.
    /// </summary>
    public enum ShopCategory
    {
        FEATURED = 0,
        FACTORY_ITEM,
        UTILITY,
        BLUEPRINT
    };

    /// <summary>
    /// Index of the first item on the shown page. CategoryClick sets it to 0, and NextPage and
    /// PrevPage move it by one page size.
    /// </summary>
    private int currentOffset;
    /// <summary>
    /// Set in LoadShopPage before the coroutine starts, and cleared on every exit path of
    /// LoadShopPageCoroutine.
    /// </summary>
    private bool isLoadingShopPage;
    public GameObject shopList;
    public GameObject shopItemPrefab;
    public Sprite highlightedButtonCategory;
    public Sprite normalButtonCategory;
    public Button categoryFeatured;
    public Button categoryFactoryItems;
    public Button categoryUtilities;
    public Button categoryBlueprints;

    private ShopCategory currentCategory;

    /// <summary>
    /// Until Start has run, requests ask the server for this many items.
    /// </summary>
    private int numberItemsToShowPerPage = 3;	// this will be calculated from HW

    void Start()
    {
        GridLayoutGroup grid = shopList.GetComponent<GridLayoutGroup>();
        Rect panelRect = this.shopList.GetComponent<Image>().rectTransform.rect;

        Vector2 cellSize = grid.cellSize;

        // Example: a 600-wide panel with 100-wide cells and 20 spacing gives 600 / 120 = 5
        // columns; a height of 400 gives (int)3.33 = 3 rows; 5 * 3 - 2 = 13 items per page.
        int numberHorizontalItemsPerPage = (int)(panelRect.width / (cellSize.x + grid.spacing.x));		// correct! assuming these positive with correct anchoring
        int numberVerticalItemsPerPage = (int)(panelRect.height / (cellSize.y + grid.spacing.y));

        this.numberItemsToShowPerPage = numberHorizontalItemsPerPage * numberVerticalItemsPerPage - 2;	// -2 to leave some room for '<' and '>' pagination
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void InitialOpenOfShop()
    {
        this.gameObject.SetActive(true);
        VisibilityToggle.HideAlmostAll(this.GetComponent<VisibilityToggle>());

        // Opening the shop always starts on Featured at offset 0.
        CategoryClick(ShopCategory.FEATURED);
    }

    public void LoadShopPage(ShopCategory shopCategory, int offset)
    {
        // Only one page request runs at a time; clicks during a load are dropped rather than
        // queued, and NextPage and PrevPage leave the offset as it is then.
        if (isLoadingShopPage)
        {
            return;
        }
        // The wait panel is shown at once, and the coroutine hides it again when the response
        // arrives.
        UIManager.instance.ToggleWaitPanel(true);
        isLoadingShopPage = true;

        this.StartCoroutine(LoadShopPageCoroutine(shopCategory, offset));
    }

    IEnumerator LoadShopPageCoroutine(ShopCategory shopCategory, int offset)
    {
        UIManager.instance.ToggleWaitPanel(true);

        WWWForm form = new WWWForm();
        form.AddField("action", "listShop");
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);// playerId
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);
        form.AddField("category", shopCategory.ToString());
        form.AddField("offset", offset);
        form.AddField("maximum", this.numberItemsToShowPerPage);

        // Posts the form to the web API; the yield suspends the coroutine until the request
        // completes or fails.
        WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
        yield return request;

        UIManager.instance.ToggleWaitPanel(false);

        // On a network error the shop is hidden and the game goes offline. The flag is reset here
        // because yield break skips the reset at the end.
        if (!string.IsNullOrEmpty(request.error))
        {
            UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\n" + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
            GameManager.getInstance().goOffline();
            this.gameObject.SetActive(false);
            isLoadingShopPage = false;
            yield break;
        }

        // only get here if www had a good connection
        try
        {

            JSONNode resultJson = JSON.Parse(request.text);
            if (resultJson["success"].AsBool == true)
            {
                // The old entries are removed only after a successful response, so a failed or
                // rejected request leaves the previous page on screen.
                clearShopItems();

                // A '<' entry appears only after the first page.
                if (offset > 0)
                {
                    GameObject shopItem = GameObject.Instantiate(shopItemPrefab);
                    shopItem.transform.name = "Pagination";

                    Text shopText = shopItem.GetComponentInChildren<Text>();
                    shopText.text = "<size=128><</size>";
                    shopText.alignment = TextAnchor.MiddleCenter;

                    // GetComponentsInChildren also returns the root's own Image. Skipping the root
                    // keeps the button background and hides only the child images, leaving the
                    // arrow text.
                    Image[] shopEntryImages = shopItem.GetComponentsInChildren<Image>();
                    foreach (Image shopEntryImage in shopEntryImages)
                    {
                        if (shopEntryImage.gameObject != shopItem)
                        { // do not disable button
                            shopEntryImage.gameObject.SetActive(false);
                        }
                    }
                    shopItem.GetComponent<ShopItemButton>().isPrevButton = true;

                    shopItem.transform.SetParent(shopList.transform, false);
                }

                foreach (JSONNode itemJSON in resultJson["shop"].AsArray)
                {
                    // Each listing supplies only a type ID and a price; the name and preview
                    // sprite come from InventoryManager.
                    int itemTypeID = itemJSON["typeID"].AsInt;
                    int comradeCashAmt = itemJSON["comradeCashAmt"].AsInt;
                    String itemName = InventoryManager.GetInstance().getName(itemTypeID);

                    GameObject shopItem = GameObject.Instantiate(shopItemPrefab);
                    shopItem.transform.name = itemName;

                    Text shopText = shopItem.GetComponentInChildren<Text>();
                    // The price uses the {0:n0} format, which adds group separators, so 1500 shows
                    // as "1,500" in an English culture.
                    shopText.text = "<size=15>" + S._(itemName) + "</size>\n<color=#dfdfdfff><i>" + S._("{0} CC", string.Format("{0:n0}", comradeCashAmt)) + "</i></color>";
                    TextLocalizer.NoteTextToBeTranslated(itemName, "Name of an in-game item or weapon");


                    Image[] shopEntryImages = shopItem.GetComponentsInChildren<Image>();
                    foreach (Image shopEntryImage in shopEntryImages)
                    {
                        if (shopEntryImage.gameObject != shopItem)
                        { // do not disable button
                            shopEntryImage.sprite = InventoryManager.GetInstance().getPreviewImage(itemTypeID);
                        }
                    }
                    // The type ID is stored for the click handler, which opens the details panel
                    // only when it is not 0.
                    shopItem.GetComponent<ShopItemButton>().shopItemTypeID = itemTypeID;

                    shopItem.transform.SetParent(shopList.transform, false);
                }

                // A '>' entry appears only when the server reports more items beyond this page.
                if (resultJson["more"].AsBool == true)
                {
                    GameObject shopItem = GameObject.Instantiate(shopItemPrefab);
                    shopItem.transform.name = "Pagination";

                    Text shopText = shopItem.GetComponentInChildren<Text>();
                    shopText.text = "<size=128>></size>";
                    shopText.alignment = TextAnchor.MiddleCenter;

                    Image[] shopEntryImages = shopItem.GetComponentsInChildren<Image>();
                    foreach (Image shopEntryImage in shopEntryImages)
                    {
                        if (shopEntryImage.gameObject != shopItem)
                        { // do not disable button
                            shopEntryImage.gameObject.SetActive(false);
                        }
                    }
                    shopItem.GetComponent<ShopItemButton>().isNextButton = true;

                    shopItem.transform.SetParent(shopList.transform, false);
                }

                // A successful listing also puts the game back online.
                GameManager.getInstance().attemptGoOnline();
            }
            else
            {
                UIManager.instance.popupAlert("Error during shop list:\n\n" + resultJson["error"]);
            }

        }
        catch (Exception e)
        {
            Debug.Log("Caught exception: " + e.Message);
            UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\nCould not parse JSON.  " + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
            GameManager.getInstance().goOffline();
            this.gameObject.SetActive(false);
        }

        isLoadingShopPage = false;
    }

    private void clearShopItems()
    {
        // Destroy is deferred to the end of the frame, so childCount does not change while this
        // loop runs.
        for (int i = shopList.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(shopList.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Parameterless wrappers, so each one can be wired directly to a category button's click
    /// event.
    /// </summary>
    public void CategoryClickFeatured()
    {
        CategoryClick(ShopCategory.FEATURED);
    }

    public void CategoryClickBlueprint()
    {
        CategoryClick(ShopCategory.BLUEPRINT);
    }

    public void CategoryClickUtility()
    {
        CategoryClick(ShopCategory.UTILITY);
    }

    public void CategoryClickFactoryItem()
    {
        CategoryClick(ShopCategory.FACTORY_ITEM);
    }

    public void CategoryClick(ShopCategory shopCategory)
    {
        // Exactly one of the four category buttons ends up with the highlighted sprite; the others
        // are reset to the normal one.
        this.currentCategory = shopCategory;
        this.currentOffset = 0;

        if (shopCategory == ShopCategory.FEATURED)
        {
            categoryFeatured.GetComponent<Image>().sprite = highlightedButtonCategory;
        }
        else
        {
            categoryFeatured.GetComponent<Image>().sprite = normalButtonCategory;
        }

        if (shopCategory == ShopCategory.FACTORY_ITEM)
        {
            categoryFactoryItems.GetComponent<Image>().sprite = highlightedButtonCategory;
        }
        else
        {
            categoryFactoryItems.GetComponent<Image>().sprite = normalButtonCategory;
        }

        if (shopCategory == ShopCategory.UTILITY)
        {
            categoryUtilities.GetComponent<Image>().sprite = highlightedButtonCategory;
        }
        else
        {
            categoryUtilities.GetComponent<Image>().sprite = normalButtonCategory;
        }

        if (shopCategory == ShopCategory.BLUEPRINT)
        {
            categoryBlueprints.GetComponent<Image>().sprite = highlightedButtonCategory;
        }
        else
        {
            categoryBlueprints.GetComponent<Image>().sprite = normalButtonCategory;
        }

        LoadShopPage(shopCategory, 0);
    }

    public void NextPage()
    {
        if (isLoadingShopPage) return;
        // The guard stops the offset from advancing when LoadShopPage would drop the request. With
        // 13 per page, offsets go 0, 13, 26.
        this.currentOffset += this.numberItemsToShowPerPage;
        LoadShopPage(this.currentCategory, this.currentOffset);
    }

    public void PrevPage()
    {
        if (isLoadingShopPage) return;
        // The '<' entry exists only when the offset is above 0, so this steps back to the previous
        // page start; for example, 26 becomes 13.
        currentOffset -= this.numberItemsToShowPerPage;
        LoadShopPage(this.currentCategory, this.currentOffset);
    }

}

/// <summary>
/// A draggable shop entry that can be dragged to place an item, or used to buy a national-spirit
/// upgrade.
/// </summary>
public class ShopItem : MonoBehaviour
{
    public SimpleJSON.JSONNode itemData;

    /// <summary>
    /// Both fields are static, so they are shared by every ShopItem. dragStart is written by
    /// whichever entry began the latest drag.
    /// </summary>
    public static bool currentlyDraggingNewObjectOntoField;
    private static Vector2 dragStart;

    private void Start()
    {
        // The EventTrigger added here takes the entry's pointer events. Each handler passes its
        // event to the grandparent with SendMessage so the surrounding list still receives it.
        EventTrigger trigger = this.gameObject.AddComponent<EventTrigger>();
        try
        {
            EventTrigger.Entry beginDrag = new EventTrigger.Entry();
            beginDrag.eventID = EventTriggerType.BeginDrag;
            // Starting a drag activates placement or purchase before the begin-drag event is
            // forwarded.
            beginDrag.callback.AddListener((eventData) => { BeginDrag(); transform.parent.parent.SendMessage("OnBeginDrag", eventData); });
            trigger.triggers.Add(beginDrag);

            EventTrigger.Entry drag = new EventTrigger.Entry();
            drag.eventID = EventTriggerType.Drag;
            drag.callback.AddListener((eventData) => { bool callOnDrag = false;
                // Example: with dragStart at (100,200) and the mouse at (110,260), |dy| = 60
                // exceeds |dx| = 10, so the drag counts as vertical and is forwarded.
                Vector2 dragDelta = (Vector2)Input.mousePosition - dragStart;
                if (Mathf.Abs(dragDelta.y) > Mathf.Abs(dragDelta.x))
                {
                    callOnDrag = true;
                }

                Vector3 mainCanvasScale = GameObject.Find("UI Canvas").GetComponent<RectTransform>().localScale;
                // The limit is 282 multiplied by the canvas's x scale; drags are forwarded only
                // while the pointer's x is below it.
                float cameraWidthInTilesToScreenCoord = 282f * mainCanvasScale.x;

                Vector3 mousePos = Input.mousePosition;

                // A drag is forwarded when it is mostly vertical or the pointer is left of its
                // start point, so a rightward horizontal drag is not passed on.
                if (mousePos.x < dragStart.x || callOnDrag == true)
                {
                    if (Input.mousePosition.x < cameraWidthInTilesToScreenCoord)
                    {
                        transform.parent.parent.SendMessage("OnDrag", eventData);
                    }
                }
            });
            trigger.triggers.Add(drag);

            EventTrigger.Entry scroll = new EventTrigger.Entry();
            scroll.eventID = EventTriggerType.Scroll;
            scroll.callback.AddListener((eventData) => { transform.parent.parent.SendMessage("OnScroll", eventData); });
            trigger.triggers.Add(scroll);

            EventTrigger.Entry endDrag = new EventTrigger.Entry();
            endDrag.eventID = EventTriggerType.EndDrag;
            endDrag.callback.AddListener((eventData) => { transform.parent.parent.SendMessage("OnEndDrag", eventData); });
            trigger.triggers.Add(endDrag);

            EventTrigger.Entry initialDrag = new EventTrigger.Entry();
            initialDrag.eventID = EventTriggerType.InitializePotentialDrag;
            initialDrag.callback.AddListener((eventData) => { transform.parent.parent.SendMessage("OnInitializePotentialDrag", eventData); });
            trigger.triggers.Add(initialDrag);
        }
        catch (Exception)
        {

        }
    }

    public void BeginDrag()
    {
        this.activatePlacementMode();

        ShopItem.currentlyDraggingNewObjectOntoField = true;
        // Records the start point that the drag handler compares against.
        dragStart = Input.mousePosition;
    }

    public void activatePlacementMode()
    {
        // National-spirit items are bought on the spot with placement mode turned off; every other
        // item is handed to CursorPlacement for placement.
        if (itemData["currency"] != null && (string)itemData["currency"] == "nationalSpirit")
        {
            CursorPlacement.getInstance().setPlacementMode(false, null);

            ulong cost = Progression.getInstance().GetNationalSpiritCost(itemData["ageID"].AsInt);
            // Checking the balance first keeps the unsigned subtraction from wrapping below zero.
            if (NationalSpirit.GetInstance().nationalSpirit >= cost)
            {
                //subtract
                NationalSpirit.GetInstance().nationalSpirit -= cost;
                Progression.getInstance().IncAgeBoost(itemData["ageID"].AsInt);

                AudioClip speechDecree = Resources.Load<AudioClip>("SFX/Vocals/ForZeMotherland");
                CursorPlacement.PlaySoundViaUI(speechDecree);

                // The label is rebuilt so its cost is queried from Progression again after the
                // boost.
                Text buyText = GetComponentInChildren<Text>();
                buyText.text = GetBuyItemText(itemData);
            }
            else
            {
                AudioClip buyFail = Resources.Load<AudioClip>("SFX/BuyFail");
                CursorPlacement.PlaySoundViaUI(buyFail);
            }
        }
        else
        {
            CursorPlacement.getInstance().setPlacementMode(true, itemData);
        }
    }

    /// <summary>
    /// Builds a two-line rich-text label: the localized name, then the cost. The cost is the
    /// national-spirit price for the item's ageID, or the "cost" field followed by " b". The name
    /// is also registered for translation.
    /// </summary>
    public static string GetBuyItemText(JSONNode buyNode)
    {
        string retval = "<size=14>" + S._((string)buyNode["name"]) + "</size>\n";
        TextLocalizer.NoteTextToBeTranslated((string)buyNode["name"], "Name of an in-game item or weapon");
        if (buyNode["currency"] != null && (string)buyNode["currency"] == "nationalSpirit")
        {
            retval += "<color=#dfdfdfff><i>" + S._("{0} Nat'l Spirit", string.Format("{0:n0}", Progression.getInstance().GetNationalSpiritCost(buyNode["ageID"].AsInt))) + "</i></color>";
        }
        else
        {
            retval += "<color=#dfdfdfff><i>" + S._("{0} b", string.Format("{0:n0}", buyNode["cost"].AsInt)) + "</i></color>";
        }
        return retval;
    }

}

/// <summary>
/// Click target on every shop grid entry; the flags and type ID are set by ShopPanel when the entry
/// is built.
/// </summary>
public class ShopItemButton : MonoBehaviour
{

    public int shopItemTypeID;
    public bool isPrevButton;
    public bool isNextButton;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Checks run in order: previous, then next, then item details. An entry with neither flag and
    /// a type ID of 0 does nothing.
    /// </summary>
    public void HandleButtonClick()
    {
        if (this.isPrevButton)
        {
            UIManager.instance.shopPanel.PrevPage();
        }
        else
        if (this.isNextButton)
        {
            UIManager.instance.shopPanel.NextPage();
        }
        else if (this.shopItemTypeID != 0)
        {
            UIManager.instance.ShowItemDetailsPanel(this.shopItemTypeID);
        }
    }
}
/// <summary>
/// Label that rebuilds itself from its buy node through GetBuyItemText when a retranslation is
/// requested.
/// </summary>
public class ShopItemText : TextLocalizer
{
    //object link to item in shop
    public JSONNode buyNode;

    public Text buyEntryText;

    // Use this for initialization
    void Start()
    {
    }

    public override void RequestTranslate()
    {
        // Nothing happens until both the node and the target Text are assigned.
        if (buyNode == null || buyEntryText == null)
        {
            return;
        }
        else
        {
            buyEntryText.text = ShopItem.GetBuyItemText(buyNode);
        }
    }
}
