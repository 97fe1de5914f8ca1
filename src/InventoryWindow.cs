using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Scroll-view content holding one InventoryItemButton per item type; reached through a static
/// instance set in Start.
/// </summary>
public class InventoryWindow : MonoBehaviour {

	public Image previewImage;	
	
	private Sprite recentlyUnlockedButtonSprite;
	private Sprite normalButtonSprite;

	private GameObject invEntryPrefab;

	private static InventoryWindow instance;

	// Use this for initialization
	void Start () {
		// GetInstance returns null until this Start has run, so callers must not use it earlier.
		instance = this;

		// close itself
		transform.parent.parent.gameObject.SetActive(false);

		// Loaded once here; addInventoryItemToInventoryButtons instantiates it, so refreshing
		// before Start would instantiate a null prefab.
		invEntryPrefab = Resources.Load<GameObject>("UI/Inventory List Entry");
	}

	public void clearInvItems()
	{
		// Walks backwards because each match is detached, which shifts the sibling indices after
		// it.
		for ( int i = gameObject.transform.childCount -1; i >= 0; i--)
		{
			InventoryItemButton invItemButton = gameObject.transform.GetChild(i).GetComponent<InventoryItemButton>();
			if ( invItemButton ) 
			{
				// Detaching first takes the button out of childCount at once, since Destroy only
				// takes effect at the end of the frame and a refill in the same frame would
				// otherwise still find the old buttons.
				invItemButton.transform.SetParent(null);
				GameObject.Destroy(invItemButton.gameObject);
			}
		}
	}	
	
	
	// Update is called once per frame
	void Update () {
	
	}
	

	public static InventoryWindow GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Rebuilds every button from InventoryManager, then recounts placed items; placed counts
	/// depend on the buttons existing, so the order must stay.
	/// </summary>
	public void refreshInventoryWindowFromStoredInventory()
	{
		// empty out all child objects from this inventory window
		clearInvItems();

		if (normalButtonSprite == null)
		{
			normalButtonSprite = Resources.Load<Sprite>("UI/backgrounds/buttons/buttonBackgroundPopup");
		}



		

		// fetch the inventoryManager and loop through every item
		foreach ( var item in InventoryManager.GetInstance().itemDict )
		{
			addInventoryItemToInventoryButtons(item.Value);
		}


		// now, we need to calculate, for deleted objects, how many of those items are placed in the inventory
		recalculatePlacedItemQuantity();

		// update any visibilities
		MainMenuButtonToggler.instance.UpdateShopVisibilityDependingOnProgression();

		
	}

	/// <summary>
	/// Groups items by type: a second item of a type already shown is added to that button instead
	/// of creating a new one.
	/// </summary>
	private void addInventoryItemToInventoryButtons(InventoryManager.ItemInformation item)	
	{
		// check to see if this is already in our list
		for ( int i = 0; i < gameObject.transform.childCount; i++)
		{
			InventoryItemButton invItemButton = gameObject.transform.GetChild(i).GetComponent<InventoryItemButton>();
			if ( invItemButton && invItemButton.typeID == item.type) // this is our inventory button, so add to it.
			{
				invItemButton.add(item);
				return;
			}
		}

		//--------------------------------------
		// if we're here, we didnt find it.

		GameObject newInvButton = (GameObject)GameObject.Instantiate(invEntryPrefab);

		var itemName = InventoryManager.GetInstance().getName(item.type);

		newInvButton.transform.name = itemName;

		Image[] allChildren = newInvButton.GetComponentsInChildren<Image>();



		foreach ( var child in allChildren)
		{
			// GetComponentsInChildren also returns the root's own Image; skipping it keeps the
			// button background and gives only child images the preview sprite.
			if ( child.gameObject != newInvButton)	// only save the children, we already have the reference to button
			{
				child.sprite = InventoryManager.GetInstance().getPreviewImage(item.type);				
			}
		}

		InventoryItemButton invButton = newInvButton.GetComponent<InventoryItemButton>();
		invButton.add(item);

		// add to correct part of the scrollview
		newInvButton.transform.SetParent(transform, false);
	}

	public void RefreshItemText()
	{
		for ( int i = 0; i < gameObject.transform.childCount; i++)
		{
			InventoryItemButton invItemButton = gameObject.transform.GetChild(i).GetComponent<InventoryItemButton>();
			if ( invItemButton ) // this is our inventory button
			{
				invItemButton.RefreshText();
			}
		}
	}
	
	public InventoryItemButton getButtonForItem(int typeID)
	{
		for ( int i = 0; i < gameObject.transform.childCount; i++)
		{
			InventoryItemButton invItemButton = gameObject.transform.GetChild(i).GetComponent<InventoryItemButton>();
			if ( invItemButton && invItemButton.typeID == typeID) // this is our inventory button
			{				
				return invItemButton;
			}
		}
		return null;
	}

	/// <summary>
	/// Resets every placed count to zero and recounts from the scene, so it can be called
	/// repeatedly without counts growing.
	/// </summary>
	public void recalculatePlacedItemQuantity()
	{        
		// first, clear out all the counts
		for ( int i = 0; i < gameObject.transform.childCount; i++)
		{
			InventoryItemButton invItemButton = gameObject.transform.GetChild(i).GetComponent<InventoryItemButton>();
			if ( invItemButton ) // this is our inventory button
			{
				invItemButton.placed = 0;
			}
		}

        // Count how many of each type exist in the scene
		List<GameObject> destroyThese = new List<GameObject>();
        ItemData[] itemDatas = GameObject.FindObjectsOfType<ItemData>();
		foreach (var itemData in itemDatas) {
			if ( itemData.inventoryInformation != null )
			{
				InventoryItemButton invButton = getButtonForItem(itemData.inventoryInformation.type);
				if ( invButton )
				{
					// A type can have at most storedItems.Count placed; extra scene objects of
					// that type, e.g. 3 placed with 2 owned, have the third removed.
					if ( invButton.placed < invButton.storedItems.Count )
						invButton.placed++;
					else
						destroyThese.Add(itemData.gameObject);
				}
				else
				{
					// we don't have any of these left in the inventory
					destroyThese.Add(itemData.gameObject);
				}
			}
		}

		// Removal runs after the scan so the array from FindObjectsOfType is not changed while it
		// is walked.
		foreach ( var removeGo in destroyThese )
			Destroy(removeGo);
		
		// Text is refreshed last so it shows the final placed counts.
		RefreshItemText();
		
	}
	
}
