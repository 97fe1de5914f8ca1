using System;
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Lets the player offer a quantity of one item type for sale at a scrap price per unit, and shows
/// the listings already on the market for that type.
/// </summary>
public class MarketSellPanel : MonoBehaviour {
	public Text currentlyInInventory;
	public Text header;
	public GameObject forSaleList;
	public GameObject saleListEntryPrefab;
	public ScrollRect scrollRect;
	public InputField inputQuantity;
	public InputField inputScrapCost;

	int currentItemTypeID;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Reopens the panel for one item type. The type is kept in currentItemTypeID, so attemptList
	/// always lists whatever type was shown last.
	/// </summary>
	public void showPanel(int itemType, int quantityInInventory, JSONArray listings){
		gameObject.SetActive(true);
		currentItemTypeID = itemType;
		header.text = S._("Market Sell ({0})", new object[]{ S._(InventoryManager.GetInstance().getName(itemType)) });
		currentlyInInventory.text = S._("Currently available in inventory: <b>{0}</b>", new object[]{ quantityInInventory });

		//Clear and repopulate list of other sale options
		forSaleList.SetActive(true);
		for (int i = forSaleList.transform.childCount - 1; i >= 0; i--) {//Would be for(int i = 0; i < ListPanel.transform.childCount; i++), but because we're destroying transforms as we go, if we start at 0 we'll look at a target that no longer exists, so we instead start at the end and work our way forwards
			Destroy(forSaleList.transform.GetChild(i).gameObject);
		}
		// With no listings the list object stays hidden. The loop below then adds nothing.
		if (listings.Count == 0) {
			forSaleList.SetActive(false);
		}

		foreach (JSONNode child in listings) {
			int listingItemType = child["itemType"].AsInt;
			float listingCost = child["salePriceScrap"].AsFloat;
			int quantity = child["quantity"].AsInt;

			// Each entry holds its own item type, price and quantity, so a click handler does not
			// have to parse the label text again.
			GameObject entry = GameObject.Instantiate(saleListEntryPrefab);
			Text infoText = entry.GetComponentInChildren<Text>();
			infoText.text = S._("{0}x @ {1} Scrap/unit", new object[]{ quantity, String.Format("{0:n2}", listingCost) });
			MarketListingEntry scriptData = entry.GetComponent<MarketListingEntry>();
			scriptData.itemType = listingItemType;
			scriptData.salePriceScrap = listingCost;
			scriptData.quantity = quantity;
			// Passing false keeps the prefab's local layout, so the layout group places the entry
			// rather than its world position.
			entry.transform.SetParent(forSaleList.transform, false);
		}

		//Scroll back to top
		scrollRect.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Quietly ignores input that does not parse, and any quantity or price of zero or less. No
	/// wait panel is shown and nothing is sent.
	/// </summary>
	public void attemptList(){
		int quantity;
		float itemValueScrap;
		try{
			quantity = int.Parse(inputQuantity.text);
			// float.Parse uses the current culture. A decimal comma or point may therefore be read
			// differently on other locales.
			itemValueScrap = float.Parse(inputScrapCost.text);
		} catch (Exception){ //If input is not a valid integer, return.  We'll just assume that input is valid, because the UI auto filters for input.
			return;
		}
		if (quantity <= 0 || itemValueScrap <= 0) {
			return;
		}

		UIManager.instance.ToggleWaitPanel (true);
		StartCoroutine (RequestList (currentItemTypeID, quantity, itemValueScrap));
	}

	/// <summary>
	/// On success the wait panel is not turned off here. It is left to ShowMarketSellPanel, while
	/// every failure branch turns it off itself.
	/// </summary>
	IEnumerator RequestList(int itemType, int itemQuantity, float itemValueScrap){
		WWWForm form = new WWWForm();
		form.AddField("action", "listItemsForSale");
		form.AddField("locale", S.GetLocale() + ".utf8");
		form.AddField("userID", GameManager.getInstance().userID);
		form.AddField("token", GameManager.getInstance().authToken);
		form.AddField("shardID", GameManager.getInstance().shardID);
		form.AddField("itemType", itemType);
		form.AddField("quantity", itemQuantity);
		// The price goes as text using the current culture's number format.
		form.AddField("salePrice", itemValueScrap.ToString());
		WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
		yield return request;

		if(!string.IsNullOrEmpty(request.error)) {
			UIManager.instance.ToggleWaitPanel(false);
			UIManager.instance.popupAlert (S._("Error communicating with server!") + "\n\n" + S._ ("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
		}
		else {
			try{
				JSONNode resultJson = JSON.Parse(request.text);
				if (resultJson["success"].AsBool) { // parse successful
					//Apply changes to inventory (items placed on sale)
					foreach (JSONNode removedObject in resultJson["removedFromInventory"].AsArray) { // iterate json array
						// The server returns each removed item, and each is removed from the local
						// inventory in turn, so the client matches the server's count rather than
						// the requested quantity.
						InventoryManager.GetInstance().RemoveFromInventory(removedObject.AsInt);
					}
					InventoryWindow.GetInstance().refreshInventoryWindowFromStoredInventory();

					//Return to sales menu
					UIManager.instance.ShowMarketSellPanel();

					//We've placed an order, let's go online to finalize it if we're not already.
					GameManager.getInstance().attemptGoOnline();
				}
				else { // if there something wrong
					UIManager.instance.ToggleWaitPanel (false);
					// An expired token sends the player back to the login panel instead of only
					// showing the error.
					if (((string)resultJson["errorCode"]) == "BAD_TOKEN") {
						UIManager.instance.popupAlert (S._("Your login credentials have expired.  Please log in again."));
						UIManager.instance.ToggleGameUI (false);
						UIManager.instance.loginPanel.SetActive (true);
					} else {
						UIManager.instance.popupAlert ((string)resultJson["error"]);
					}
				}

			} catch (Exception e) { // if something represent error in JSONObject
				UIManager.instance.ToggleWaitPanel (false);
				Debug.Log ("Caught exception: " + e.Message);
				UIManager.instance.popupAlert (S._("Error communicating with server!") + "\n\nCould not parse JSON.  " + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
			}
		}
	}
}
