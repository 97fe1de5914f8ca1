/*
 * Keeps the player's inventory in itemDict, keyed by item ID, and answers lookups about item types
 * from the items JSON table in Resources. QueryServerForInventory posts a listInventory request.
 * On success it clears itemDict and the inventory window, then refills both from the server's
 * array and marks the inventory synced. It may also bring the game back online or notify Turbo.
 * Start must run before the other methods, because it creates itemDict and loads the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InventoryManager : MonoBehaviour
{
    /// <summary>
    /// Becomes true after the first successful server sync and is never reset in this class.
    /// </summary>
    private bool inventorySynced;

    private static InventoryManager instance;

    public enum ItemTypes{
        TURBO_CAPITALISM=11,
    }

    /// <summary>
    /// getItemCategory parses the table's type text into these names, and anything else maps to
    /// UNKNOWN.
    /// </summary>
    public enum ItemCategory{
        FACTORY_ITEM,
        UTILITY,
        BLUEPRINT,
        SCRAP,
        UNKNOWN,
    }

    public class ItemInformation
    {
        public int ID;
        public int type;
    }

    void Start()
    {
        instance = this;
        itemDict = new Dictionary<int, ItemInformation>();

        // The table is loaded only if it is not already present.
        if( itemTypes == null )
        {
            TextAsset textAsset = Resources.Load("items") as TextAsset;
            itemTypes = SimpleJSON.JSONNode.Parse( textAsset.text );
        }
    }

    public void SyncInventoryWithServer()
    {
        StartCoroutine( QueryServerForInventory() );
    }

    /// <summary>
    /// becauseTurbo is passed through, and a positive value makes a successful sync call Turbo's
    /// callback with it.
    /// </summary>
    public void SyncInventoryWithServerForced( int becauseTurbo = 0 )
    {
        StartCoroutine( QueryServerForInventory( becauseTurbo ) );
    }

    IEnumerator QueryServerForInventory( int becauseTurbo = 0 )
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "listInventory");
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);
        var request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);

        yield return request;

        // The wait panel is hidden before the result is checked, so it closes on errors too.
        UIManager.instance.ToggleWaitPanel(false);

        if( !String.IsNullOrEmpty(request.error) )
        {
            UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\n" + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error );
        }
        else
        {
            SimpleJSON.JSONNode resultJson = null;

            try{
                resultJson = SimpleJSON.JSON.Parse( request.text );
            }catch( Exception e )
            {
                Debug.Log( "Caught exception: " + e.Message );

                //probably something is wrong...
                UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\nCould not parse JSON.  " + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text );
            }



            // resultJson stays null when parsing threw, and the alert above is then the only
            // feedback.
            if( resultJson != null ) //this shouldn't throw a nullref but in case...
            {

                // The dictionary and window are cleared before the refill, so the result mirrors
                // the server's list exactly.
                if( resultJson["success"].AsBool )
                {
                    //clear dict
                    itemDict.Clear();

                    //clear ui inv items
                    InventoryWindow.GetInstance().clearInvItems();

                    //loop over inventory array
                    foreach( SimpleJSON.JSONNode item in resultJson["inventory"].AsArray )
                    {
                        AddToInventory(item["id"].AsInt, item["type"].AsInt);
                    }

                    //refresh ui
                    InventoryWindow.GetInstance().refreshInventoryWindowFromStoredInventory();

                    //we're good
                    inventorySynced = true;

                    //if we were offline before, we're not now...
                    if( GameManager.getInstance().getOffline() )
                    {
                        GameManager.getInstance().attemptGoOnline();

                        //recognize that we're online -- show main menu
                        UIManager.instance.InventoryMenuButtonClicked();
                    }

                    if( becauseTurbo > 0 )
                    {
                        Turbo.instance.InventorySyncFinishedCallback( becauseTurbo );
                    }

                }else{

                    UIManager.instance.popupAlert("Server Error while checking for inventory!  \n\nError:  " + (string)resultJson["error"]);

                }
            }

        }

    }



    public bool isSyncedWithServer()
    {
        return inventorySynced;
    }

    // Update is called once per frame
    void Update()
    {

    }


    /// <summary>
    /// Maps item ID to its information, and several IDs can share one type.
    /// </summary>
    public Dictionary<int, ItemInformation> itemDict;
    /// <summary>
    /// Parsed items table, keyed by type ID as text.
    /// </summary>
    SimpleJSON.JSONNode itemTypes;

    /// <summary>
    /// Uses Add, so an ID already present throws; the sync path clears itemDict first.
    /// </summary>
    public void AddToInventory(int itemID, int itemTypeID)
    {
        ItemInformation newItem = new ItemInformation();
        newItem.type = itemTypeID;
        newItem.ID = itemID;
        itemDict.Add( itemID, newItem );

    }

    /// <summary>
    /// Removing an ID that is not present does nothing.
    /// </summary>
    public void RemoveFromInventory(int itemID)
    {
        itemDict.Remove( itemID );

    }

    /// <summary>
    /// Negative or unknown type IDs fall back to the entry for type 0, so getName(-3) returns
    /// getName(0).
    /// </summary>
    public string getName(int typeID)
    {
        if( typeID < 0 )
        {
            return getName( 0 );
        }

        var data = this.itemTypes[typeID.ToString()];
        if( data != null )
        {
            return data["name"];
        }

        return getName(0);
    }

    /// <summary>
    /// Loads the sprite whose Resources path is stored under previewSprite, and returns null for
    /// negative or unknown types.
    /// </summary>
    public Sprite getPreviewImage(int typeID)
    {
        if( typeID < 0 )
        {
            return null;
        }

        var data = this.itemTypes[typeID.ToString()];
        if( data != null && data["previewSprite"] != null )
        {
            return Resources.Load<Sprite>( data["previewSprite"] );
        }

        return null;

    }

    /// <summary>
    /// Returns the path text itself rather than the sprite, which InventoryItemButton puts into
    /// placement data.
    /// </summary>
    public string getPreviewImageString(int typeID)
    {
        if( typeID < 0 )
        {
            return null;
        }

        var data = this.itemTypes[typeID.ToString()];
        if( data != null )
        {
            return data["previewSprite"];
        }

        return null;
    }

    public string getDefaultDescription(int typeID)
    {
        if( typeID < 0 )
        {
            return null;
        }

        var data = this.itemTypes[typeID.ToString()];
        if( data != null )
        {
            return data["defaultDescription"];
        }
        return null;
    }

    /// <summary>
    /// Returns an empty string rather than null for negative or unknown types.
    /// </summary>
    public string getPrefabString(int typeID)
    {
        if( typeID < 0 )
        {
            return String.Empty;
        }

        var data = this.itemTypes[typeID.ToString()];
        if( data != null )
        {
            return data["prefab"];
        }

        return String.Empty;
    }

    /// <summary>
    /// Unlike the other getters it does not test for negative IDs. An unknown type, a missing type
    /// field, or text that is not an ItemCategory name all give UNKNOWN, with parse errors
    /// swallowed.
    /// </summary>
    public ItemCategory getItemCategory(int typeID)
    {
        var data = this.itemTypes[typeID.ToString()];

        try{
            if( data != null && data["type"] != null ) {
                return (ItemCategory) Enum.Parse( typeof(ItemCategory), data["type"]);
            }
        }catch( Exception ){}

        return ItemCategory.UNKNOWN;
    }

    /// <summary>
    /// Linear scan over all owned items, true as soon as any item has the type.
    /// </summary>
    internal bool hasItemOfType(int itemType)
    {
        foreach( var kvp in itemDict )
        {
            if( kvp.Value.type == itemType )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Refreshes the inventory window a quarter second later, through a coroutine run on this
    /// component.
    /// </summary>
    public void planRefreshFromStoredCoroutine()
    {
        StartCoroutine( refreshFromStoredCoroutine() );
    }

    static IEnumerator refreshFromStoredCoroutine()
    {
        yield return new WaitForSeconds( .25f );
        InventoryWindow.GetInstance().refreshInventoryWindowFromStoredInventory();
    }

    /// <summary>
    /// Returns the component that most recently ran Start, or null before any has.
    /// </summary>
    public static InventoryManager GetInstance()
    {
        return instance;
    }

}
