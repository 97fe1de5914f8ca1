/*
 * Shows the details of one inventory item type and runs the actions offered on it: buying one on
 * the scrap market, converting one to scrap, buying with ComradeCash, and using it.
 * ShowForItemType must run first, because it stores the type and the quoted scrap price in fields
 * that every button handler reads. Each handler shows the wait panel and starts a coroutine. The
 * coroutine posts a form with the action, locale, user ID, token, shard ID and item type to the
 * web API. On success it updates InventoryManager, rebuilds InventoryWindow and reopens these
 * details through UIManager. A network error, a BAD_TOKEN reply, any other server error, or text
 * that does not parse each end in an alert.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using UnityEngine.UI;

public class ItemDetailsPanel : MonoBehaviour {

	/// <summary>
	/// Set by ShowForItemType and sent by all four action handlers; a value of zero or below means
	/// the panel is in its "Select item..." state.
	/// </summary>
	private int currentlyShowingItemTypeID;
	/// <summary>
	/// Holds the price quoted to the player, so the purchase request sends that price and not one
	/// read again later.
	/// </summary>
	private float promisedScrapCost;

	public Image itemImage;
	public Text itemTitle;
	public Text description;
	public Text availabilityText;

	public Text marketSaleText;
	public Text buyOnMarketButtonText;
	public Button buyOnMarket;
	public Button sellOnMarket;

	public Text shopText;
	public Button shopButton;
	public Button getMoreCCButton;

	public Text scrapText;
	public Button scrapButton;

	public Text useText;
	public Button useButton;

	public Image chestUnlockImage;
	public Text chestUnlockName;



	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Sets which sections and buttons are visible. A zero or negative scrapBuyPrice hides market
	/// buying, a zero or negative comradeCashValue hides the shop, and converting or using needs at
	/// least one item held. A null customDescription falls back to InventoryManager's default text.
	/// </summary>
	public void ShowForItemType(int itemType, float playerScrapCount, float scrapBuyPrice, int quantityInInventory, int convertToScrapValue, int comradeCashValue, string useLabelText, string useButtonText, string customDescription, int playerComradeCash)
	{
		// The panel is activated before the type is checked, so calling with itemType 0 still
		// opens it in the placeholder state.
		gameObject.SetActive(true);
		currentlyShowingItemTypeID = itemType;

		// This path returns before InventoryManager is read and hides every action button;
		// itemImage is left showing whatever it had before.
		if ( itemType <= 0)	// hide the panel
		{
			itemTitle.text = S.
			_("Select item...");
			description.text = S.
			_("Choose an inventory item to get more information about it.");
			availabilityText.text = string.Empty;

			marketSaleText.text = string.Empty;
			buyOnMarket.gameObject.SetActive(false);
			sellOnMarket.gameObject.SetActive(false);

			shopText.text = string.Empty;
			shopButton.gameObject.SetActive(false);
			getMoreCCButton.gameObject.SetActive(false);

			scrapText.text = string.Empty;			
			scrapButton.gameObject.SetActive(false);

			useText.text = string.Empty;
			useButton.gameObject.SetActive(false);
			return;
		}

		InventoryManager im = InventoryManager.GetInstance();
		InventoryManager.ItemCategory category = im.getItemCategory(itemType);

		itemTitle.text = S._(im.getName(itemType));
		itemImage.sprite = im.getPreviewImage(itemType);

		// Description order is the caller's text, then the manager's default, then a fixed text
		// picked by category.
		if ( customDescription == null )
			customDescription = im.getDefaultDescription(itemType);

		if ( customDescription != null )
			description.text = customDescription;
		else {
			if (category == InventoryManager.ItemCategory.FACTORY_ITEM)
				description.text = S._("This is a <b>factory item</b>.  It may be placed in your factory.");
			else if ( category == InventoryManager.ItemCategory.SCRAP)
				description.text = "Several pieces of <b>Scrap</b> can be used to craft an item, or use it for trading.";
			else if ( category == InventoryManager.ItemCategory.UTILITY)
				description.text = "???";
			else if ( category == InventoryManager.ItemCategory.BLUEPRINT)
				description.text = "This community created <b>blueprint</b> allows you to produce a new item in your factory: ITEM NAME.  This blueprint was created by USER.";
			else
				description.text = "???";
		}


		// Shows the count the caller passed in, for example "There are 3 of these in your
		// inventory total." for quantityInInventory 3.
		availabilityText.text = S.
		_("There are <b>{0}</b> of these in your inventory total.", quantityInInventory);

		// ----------  Prepare market sale panel
		promisedScrapCost = scrapBuyPrice;		// store this just in case; we don't want the user to end up paying a different price because of market fluctuations

		// For a price of 12.5 the label is "12.5" and buying is allowed; a price of 0 or -1 gives
		// "N/A" and hides the Buy button.
		string scrapCostLabel = scrapBuyPrice.ToString();
		bool allowScrapBuy = true;

		if ( scrapBuyPrice <= 0)
		{
			scrapCostLabel = "N/A";
			allowScrapBuy = false;
		}


		marketSaleText.text = S.
		_("Current lowest Scrap sale value: <b>{0}</b> scrap.", scrapCostLabel);		
		marketSaleText.text += "\n(" + S.
		_("You have <b>{0}</b> Scrap.", playerScrapCount) + ")";

		buyOnMarketButtonText.text = S.
		_("Buy on Market - {0} Scrap", scrapCostLabel);

		buyOnMarket.gameObject.SetActive(allowScrapBuy);
		// Selling is offered for every real item type, even when quantityInInventory is 0.
		sellOnMarket.gameObject.SetActive(true);


		// ----------  Prepare politburo shop panel
		if ( comradeCashValue > 0)
		{
			// The ComradeCash price goes in as a string and the player's balance goes in as the
			// raw int.
			shopText.text = S.
			_("Available from Politburo: <b>{0}</b> ComradeCash.  (You have {1} CC)", comradeCashValue.ToString(), playerComradeCash);
			shopButton.gameObject.SetActive(true);
			getMoreCCButton.gameObject.SetActive(true);
			shopText.gameObject.SetActive(true);
		}
		else
		{
			shopText.gameObject.SetActive(false);
			shopButton.gameObject.SetActive(false);
			getMoreCCButton.gameObject.SetActive(false);
		}


		// ----------  Prepare Convert To Scrap panel
		if (convertToScrapValue > 0 && quantityInInventory > 0)
		{
			// For convertToScrapValue 5 and quantity 2 this shows "Convert 1x ... 5 Scrap"; with
			// quantity 0 the section is hidden whatever the value is.
			scrapText.text = S.
			_("Don't want it?  Convert 1x of these items to <b>{0}</b> Scrap!", convertToScrapValue);
			scrapText.gameObject.SetActive(true);
			scrapButton.gameObject.SetActive(true);
		}
		else
		{
			scrapText.gameObject.SetActive(false);
			scrapButton.gameObject.SetActive(false);
		}


		// ----------  Prepare Use Item panel
		if (quantityInInventory > 0 && useLabelText != null)
		{
			// Only a null label hides this section; an empty string still shows the Use button
			// with blank text.
			useText.text = useLabelText;
			useButton.gameObject.SetActive(true);
			useText.gameObject.SetActive(true);
		}
		else
		{
			useButton.gameObject.SetActive(false);
			useText.gameObject.SetActive(false);
		}


	}


	/// <summary>
	/// Lets other code read which item type the panel last showed.
	/// </summary>
	public int getCurrentItemTypeID() { return currentlyShowingItemTypeID; }





	/// <summary>
	/// Sends promisedScrapCost, the price shown when the panel was filled, not a fresh market
	/// price. The wait panel stays up until the request comes back.
	/// </summary>
	public void buyOnScrapMarket()
	{		
		UIManager.instance.ToggleWaitPanel(true);		
		StartCoroutine( RequestBuyOnScrapMarket(currentlyShowingItemTypeID, promisedScrapCost, 1) );
	}

	/// <summary>
	/// The form always asks for one item, whatever value the quantity argument has.
	/// </summary>
	IEnumerator RequestBuyOnScrapMarket(int itemType, float scrapBuyPrice, int quantity)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "buyItemWithScrap");
		form.AddField("locale", S.
		GetLocale() + ".utf8");

		// include authentication parameters
		form.AddField("userID", GameManager.getInstance().userID);
		form.AddField("token", GameManager.getInstance().authToken);

		// server needs to know which shard we are on
		form.AddField("shardID", GameManager.getInstance().shardID);


		form.AddField("itemType", itemType);
		// The float goes to the server as its default string form, the same form the button label
		// showed.
		form.AddField("salePrice", scrapBuyPrice.ToString());
		form.AddField("quantity", 1);		// currently we only buy a single item with this price				


		// Passing a form makes WWW send a POST to the URL from GameManager.
		WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);

		// The coroutine waits here until the request finishes. The wait panel is hidden before any
		// branch, so every outcome below clears it.
		yield return request;
		UIManager.instance.ToggleWaitPanel(false);
		
		// A network-level failure skips parsing and shows the error text WWW gives.
		if(!string.IsNullOrEmpty(request.error))
		{		
			UIManager.instance.popupAlert(S.
			_("Error communicating with server!") + "\n\n" + S.
			_("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
			yield break;

		} else {

			try 
			{
				// Parsing happens inside the try, so a reply that is not JSON, or a missing field
				// that throws, ends in the catch alert with the raw reply.
				JSONNode resultJson = JSON.Parse(request.text);
				
				if (resultJson["success"].AsBool)
				{
					// grab the new ids and add it to our inventory
					foreach (JSONNode newObj in resultJson["newItemIDs"].AsArray)
					{
						// Each ID the server returns becomes one inventory entry of the bought
						// type.
						InventoryManager.GetInstance().AddToInventory(newObj.AsInt, itemType);
					}

					// refresh the inventory interface
					InventoryWindow.GetInstance().refreshInventoryWindowFromStoredInventory();
					
					// Runs after the window is rebuilt from the updated InventoryManager, so the
					// panel opens again on the same type once the inventory is up to date.
					UIManager.instance.ShowItemDetailsPanel(itemType);
				}
				else // error occurred
				{
					// An expired token hides the game UI and shows the login panel; the inventory
					// is left unchanged.
					if ( (string)resultJson["errorCode"] == "BAD_TOKEN")
					{
						UIManager.instance.popupAlert(S.
						_("Your login credentials have expired.  Please log in again."));
						UIManager.instance.ToggleGameUI(false);
						UIManager.instance.loginPanel.SetActive(true);
						yield break;

					}
					else {	// other error that was returned from server
						// Any other failure shows the server's "error" text as it stands.
						UIManager.instance.popupAlert((string)resultJson["error"]);
						yield break;
					}
				}								
			} 
			catch (System.Exception e)
			{
				// The exception is logged, and the alert shows the raw server text to help
				// diagnose it.
				Debug.Log("Caught exception: " + e.Message);
				UIManager.instance.popupAlert(S.
				_("Error communicating with server!") + "\n\nCould not parse JSON.  " + S.
				_("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
				yield break;
			}
		}
	}



	/// <summary>
	/// Converts one unit of the shown type; the wait panel is cleared inside the coroutine.
	/// </summary>
	public void doConvertToScrap()
	{
		UIManager.instance.ToggleWaitPanel(true);
		StartCoroutine(RequestConvertToScrap(currentlyShowingItemTypeID, 1));
	}


	/// <summary>
	/// The form always sends quantity 1.
	/// </summary>
	IEnumerator RequestConvertToScrap(int itemType, int quantity)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "convertToScrap");
		form.AddField("locale", S.
		GetLocale() + ".utf8");

		// include authentication parameters
		form.AddField("userID", GameManager.getInstance().userID);
		form.AddField("token", GameManager.getInstance().authToken);

		// server needs to know which shard we are on
		form.AddField("shardID", GameManager.getInstance().shardID);


		form.AddField("itemType", itemType);
		form.AddField("quantity", 1);		// currently we only convert a single item


		WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);

		yield return request;
		UIManager.instance.ToggleWaitPanel(false);
		
		if(!string.IsNullOrEmpty(request.error))
		{		
			UIManager.instance.popupAlert(S.
			_("Error communicating with server!") + "\n\n" + S.
			_("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
			yield break;

		} else {

			try 
			{
				JSONNode resultJson = JSON.Parse(request.text);
				
				if (resultJson["success"].AsBool)
				{
					// The server lists the exact item IDs it removed, and each one is removed
					// locally by ID.
					foreach (JSONNode remObj in resultJson["removedFromInventory"].AsArray)
					{
						InventoryManager.GetInstance().RemoveFromInventory(remObj.AsInt);
					}

					// refresh the inventory interface
					InventoryWindow.GetInstance().refreshInventoryWindowFromStoredInventory();	
					
					UIManager.instance.ShowItemDetailsPanel(itemType);
				}
				else // error occurred
				{
					if ( (string)resultJson["errorCode"] == "BAD_TOKEN")
					{
						UIManager.instance.popupAlert(S.
						_("Your login credentials have expired.  Please log in again."));
						UIManager.instance.ToggleGameUI(false);
						UIManager.instance.loginPanel.SetActive(true);
						yield break;

					}
					else {	// other error that was returned from server
						UIManager.instance.popupAlert((string)resultJson["error"]);
						yield break;
					}
				}								
			} 
			catch (System.Exception e)
			{
				Debug.Log("Caught exception: " + e.Message);
				UIManager.instance.popupAlert(S.
				_("Error communicating with server!") + "\n\nCould not parse JSON.  " + S.
				_("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
				yield break;
			}
		}
	}




	/// <summary>
	/// Buys one unit of the shown type with ComradeCash.
	/// </summary>
	public void buyWithComradeCash()
	{
		UIManager.instance.ToggleWaitPanel(true);
		StartCoroutine(RequestBuyWithComradeCash(currentlyShowingItemTypeID, 1));		
	}


	/// <summary>
	/// Unlike the other two requests, this one sends the quantity argument; the handler always
	/// passes 1.
	/// </summary>
	IEnumerator RequestBuyWithComradeCash(int itemType, int quantity)
	{

		WWWForm form = new WWWForm();
		form.AddField("action", "buyWithComradeCash");
		form.AddField("locale", S.
		GetLocale() + ".utf8");

		// include authentication parameters
		form.AddField("userID", GameManager.getInstance().userID);
		form.AddField("token", GameManager.getInstance().authToken);

		// server needs to know which shard we are on
		form.AddField("shardID", GameManager.getInstance().shardID);

		form.AddField("itemType", itemType);
		form.AddField("quantity", quantity);		
		

		WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);

		yield return request;
		UIManager.instance.ToggleWaitPanel(false);
		
		if(!string.IsNullOrEmpty(request.error))
		{		
			UIManager.instance.popupAlert(S.
			_("Error communicating with server!") + "\n\n" + S.
			_("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
			yield break;

		} else {
			
			try 
			{
				JSONNode resultJson = JSON.Parse(request.text);
				
				if (resultJson["success"].AsBool)
				{
					// grab the new ids and add it to our inventory
					foreach (JSONNode newObj in resultJson["newItemIDs"].AsArray)
					{
						InventoryManager.GetInstance().AddToInventory(newObj.AsInt, itemType);
					}


					// refresh the inventory interface
					InventoryWindow.GetInstance().refreshInventoryWindowFromStoredInventory();	

					
					UIManager.instance.ShowItemDetailsPanel(itemType);

					// Called only after a successful purchase, once the inventory and panel are
					// updated.
					GameManager.getInstance().attemptGoOnline();

				}
				else // error occurred
				{
					if ( (string)resultJson["errorCode"] == "BAD_TOKEN")
					{
						UIManager.instance.popupAlert(S.
						_("Your login credentials have expired.  Please log in again."));
						UIManager.instance.ToggleGameUI(false);
						UIManager.instance.loginPanel.SetActive(true);
						yield break;

					}
					else {	// other error that was returned from server
						UIManager.instance.popupAlert((string)resultJson["error"]);
						yield break;
					}
				}								
			} 
			catch (System.Exception e)
			{
				Debug.Log("Caught exception: " + e.Message);
				UIManager.instance.popupAlert(S.
				_("Error communicating with server!") + "\n\nCould not parse JSON.  " + S.
				_("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
				yield break;
			}
		}
	}

	/// <summary>
	/// Uses one unit of the shown type; what happens depends on the "useType" in the reply.
	/// </summary>
	public void requestUse()
	{
		UIManager.instance.ToggleWaitPanel(true);
		StartCoroutine(RequestUseRoutine(currentlyShowingItemTypeID));
	}

	/// <summary>
	/// A success is acted on only when useType is "unlockChest"; a success with any other useType
	/// changes nothing locally and does not refresh the window.
	/// </summary>
	IEnumerator RequestUseRoutine(int itemType)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", "use");
		form.AddField("locale", S.
		GetLocale() + ".utf8");

		// include authentication parameters
		form.AddField("userID", GameManager.getInstance().userID);
		form.AddField("token", GameManager.getInstance().authToken);

		// server needs to know which shard we are on
		form.AddField("shardID", GameManager.getInstance().shardID);


		form.AddField("itemType", itemType);
		
		WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);

		yield return request;
		UIManager.instance.ToggleWaitPanel(false);		

		
		if(!string.IsNullOrEmpty(request.error))
		{		
			UIManager.instance.popupAlert(S.
			_("Error communicating with server!") + "\n\n" + S.
			_("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
			yield break;

		} else {
			
			try 
			{
				JSONNode resultJson = JSON.Parse(request.text);
				
				if (resultJson["success"].AsBool)
				{
					// The reply names the unlocked item's type and ID and the IDs of the key and
					// the chest used up.
					if ( (string)resultJson["useType"] == "unlockChest" )
					{
						// get the unlocked item data
						int unlockType = resultJson["itemType"].AsInt;
						int unlockedId = resultJson["itemID"].AsInt;

						// The new item is added before the key and the chest are removed, and the
						// window is rebuilt once after all three changes.
						InventoryManager.GetInstance().AddToInventory(unlockedId, unlockType);

						// after we get the object, delete the item used and chest unlocked
						InventoryManager.GetInstance().RemoveFromInventory(resultJson["deletedKey"].AsInt);	
						// Both removals go by server ID, so the local inventory follows exactly
						// what the server deleted.
						InventoryManager.GetInstance().RemoveFromInventory(resultJson["deletedChest"].AsInt);	


						// refresh the inventory interface
						InventoryWindow.GetInstance().refreshInventoryWindowFromStoredInventory();

						// show some sort of animation for the unlocked thing
						if (unlockType != 0 && unlockedId != 0)
						{
							// The reveal runs only when both the unlocked type and ID are nonzero;
							// otherwise the inventory still changes but nothing is shown.
							UIManager.instance.chestUnlockPanel.GetComponent<VisibilityToggle>().ToggleVis();
							UIManager.instance.menuPanel.SetActive(true);
							chestUnlockImage.sprite = InventoryManager.GetInstance().getPreviewImage(unlockType);

							Animator anim = UIManager.instance.chestUnlockPanel.GetComponentInChildren<Animator>();
							// Layer -1 with normalized time 0 restarts the "chestUnlock" state
							// from its start each time.
							anim.Play("chestUnlock", -1, 0f);

							chestUnlockName.text = S.
							_(InventoryManager.GetInstance().getName(unlockType));

							// fire off this goOnline in case of purchased Factories + Houses first use
							GameManager.getInstance().attemptGoOnline();
						}

					}

				}
				else // error occurred
				{
					if ( (string)resultJson["errorCode"] == "BAD_TOKEN")
					{
						UIManager.instance.popupAlert(S.
						_("Your login credentials have expired.  Please log in again."));
						UIManager.instance.ToggleGameUI(false);
						UIManager.instance.loginPanel.SetActive(true);
						yield break;

					}
					else {	// other error that was returned from server
						UIManager.instance.popupAlert((string)resultJson["error"]);
						yield break;
					}
				}								
			} 
			catch (System.Exception e)
			{
				// Same parse-failure alert as the other requests; nothing after it runs, so the
				// coroutine ends here.
				Debug.Log("Caught exception: " + e.Message);
				UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\nCould not parse JSON.  " + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nThis is the text returned from the server:\n" + request.text);
			}
		}
	}
}
