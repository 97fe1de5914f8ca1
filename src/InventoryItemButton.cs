/*
 * Represents one inventory slot for a single item type. It collects the owned items of that type
 * and shows their count. When clicked, it puts the cursor into placement mode for that type if one
 * is still unplaced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItemButton : MonoBehaviour {

    /// <summary>
    /// 0 means the slot has no type yet; the first item added sets it.
    /// </summary>
    public int typeID;

    /// <summary>
    /// How many of storedItems are currently placed; hasAvailable compares it with the stored
    /// count.
    /// </summary>
    public int placed;

    public List<InventoryManager.ItemInformation> storedItems = new List<InventoryManager.ItemInformation>();

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}

    public void RefreshText()
    {
        //update the UI text
        var count = storedItems.Count; 

        var text = transform.GetComponentInChildren<Text>();
        if( text )
        {
            // The object's name is used as the translation key for the title line.
            text.text="<size=14>" + S._(this.name) + "</size>\n<color=#dfdfdfff><i>";

            var itemCat = InventoryManager.GetInstance() .getItemCategory(typeID);

            // Factory items show placed against owned, e.g. 2/5 placed; other categories show only
            // the owned count.
            if( itemCat == InventoryManager.ItemCategory.FACTORY_ITEM )
            {
                text.text += S._("{0}/{1} placed", String.Format("{0:n0}", placed), String.Format("{0:n0}", count) );
            }else{
                text.text += S._("{0} owned", String.Format("{0:n0}", count) );
            }

            text.text += "</i></color>";

        }

    }

    /// <summary>
    /// Accepts an item if the slot is still empty or the types match, and returns false without
    /// storing it otherwise.
    /// </summary>
    public bool add(InventoryManager.ItemInformation item)
    {
        if( typeID == 0 )
        {
            typeID = item.type;
            storedItems.Add( item );

            return true;
        }

        if( typeID != item.type )
        {
            return false;
        }

        storedItems.Add( item );

        return true;
    }

    /// <summary>
    /// Static, so it records the type of the last button clicked across all instances.
    /// </summary>
    public static int lastClickedInventoryItemButtonTypeID
    {
        get;
        private set;
    }

    public void activatePlacementMode()
    {
        lastClickedInventoryItemButtonTypeID = typeID;

        // If the details panel is open, it is switched to this type.
        if( UIManager.instance.itemDetailsPanel.gameObject.activeSelf )
        {
            UIManager.instance.ShowItemDetailsPanel( typeID );
        }

        //check if it is placeable
        if( InventoryManager.GetInstance().getItemCategory(typeID) != InventoryManager.ItemCategory.FACTORY_ITEM ){

            CursorPlacement.getInstance().setPlacementMode(false, null);
            return;
        }

        // With every stored item already placed, a buzzer plays and placement mode is turned off.
        if( !hasAvailable() )
        {
            var buzzerSound = Resources.Load<AudioClip>("SFX/BuyFail");
            CursorPlacement.PlaySoundViaUI( buzzerSound );
            CursorPlacement.getInstance().setPlacementMode(false, null);
            return;
        }

        // The placement data carries a cost of 0 and the inventory type ID, along with the name,
        // prefab and preview read from the item table.
        var placementData = new SimpleJSON.JSONClass();

        placementData["name"] = InventoryManager.GetInstance().getName(typeID);
        placementData["cost"].AsInt = 0;
        placementData["prefab"] = InventoryManager.GetInstance().getPrefabString(typeID);
        placementData["preview"] = InventoryManager.GetInstance().getPreviewImageString(typeID);
        placementData["inventoryTypeID"].AsInt = typeID;

        CursorPlacement.getInstance().setPlacementMode(true, placementData);
    }

    public bool hasAvailable()
    {
        return placed < storedItems.Count;
    }

}
