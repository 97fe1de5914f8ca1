/*
 * Builds the shop list at startup from the shopData JSON resource, one prefab entry per item. It
 * then tracks which entries are unlocked, through each entry's active flag, and which are recently
 * unlocked, through the sprite on its button. Because that state lives only in the hierarchy,
 * getUnlockedBuyOptionsJson reads it back from the children, and resetBuyOptionsToNewGame returns
 * it to the single starting item. In debug builds, Update also watches typed keys for seven-letter
 * cheat words.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;

public class BuyWindow : MonoBehaviour {

    public Image previewImage;

    public Sprite recentlyUnlockedButtonSprite;
    public Sprite normalButtonSprite;
	
	private static BuyWindow instance;

	/// <summary>
	/// Rolling buffer of the last characters typed, at most seven long.
	/// </summary>
	string lastLettersTyped = string.Empty;


	void Start () {
		// Create the contents of the buy window.
		// Load shop data.
		var shopNodeText = (Resources.Load("shopData") as TextAsset);
		var shopNode = JSON.Parse(shopNodeText.text);

		// Load list entry prefab.
		var listEntryPrefab = (GameObject)Resources.Load("Buy List Entry");

		// Create instances of the list entry prefab.
		foreach(var buyNode in shopNode.Childs) {
			var newListEntry = Instantiate(listEntryPrefab);
			newListEntry.transform.SetParent(this.transform, false);
			// Naming the entry after the item lets the string overload of
			// setButtonAsRecentlyUnlocked find it with FindChild.
			newListEntry.transform.name = buyNode["name"];

			// Setup text script
			ShopItemText textComponent = newListEntry.AddComponent<ShopItemText>();
			textComponent.buyNode = buyNode;
			textComponent.buyEntryText = newListEntry.GetComponentInChildren<Text>();
			textComponent.RegisterForRetranslate();
			textComponent.RequestTranslate();
			
			var imageComponents = newListEntry.GetComponentsInChildren<Image>();
			foreach(var imageComponent in imageComponents) {
				// Setup preview sprite.
				if (imageComponent.gameObject != newListEntry) {
					imageComponent.sprite = Resources.Load<Sprite>((string)buyNode["preview"]);
				}
			}
			// Setup shop item script
			ShopItem shopItem = newListEntry.GetComponent<ShopItem>();
			shopItem.itemData = buyNode;

			// Set initial state.
			newListEntry.SetActive(false);
		}

		// After the reset, all entries are inactive and marked as old except the starting item.
		resetBuyOptionsToNewGame();

		// Get placement preview stuff for use within the buy window.
		previewImage = GameObject.Find("Placement Preview").GetComponent<Image>();

		// Set only after the list is built, so GetInstance returns null until this Start has
		// finished.
		instance = this;
		
		gameObject.transform.parent.parent.gameObject.SetActive(false);
	}

	public void resetBuyOptionsToNewGame() {
		// Set the initial state of this buy list.
		for(int bi = 0; bi < gameObject.transform.childCount; bi++) {
			ShopItem shopItem = gameObject.transform.GetChild(bi).GetComponent<ShopItem>();
			if (shopItem) {
				shopItem.gameObject.SetActive(false);
			}
			
		}
		
		markAllBuyOptionsAsOld();
		unlockBuyOption("One input machine");
		lastLettersTyped = string.Empty;
	}

	public void unlockBuyOption(string shopItemString) {

		for(int bi = 0; bi < gameObject.transform.childCount; bi++) {
			ShopItem shopItem = gameObject.transform.GetChild(bi).GetComponent<ShopItem>();
			// Only the first entry whose JSON name matches is unlocked, and a name with no entry
			// changes nothing.
			if (shopItem && (string)shopItem.itemData["name"] == shopItemString) {
				setButtonAsRecentlyUnlocked(shopItem.gameObject, true);
				shopItem.gameObject.SetActive(true);
				return;
			}
		}

	}

	public void setButtonAsRecentlyUnlocked(GameObject buttonGameObject, bool recentlyUnlocked) {
		// Sets button object sprite to either normal or recently unlocked color.
		Button buttonComponent = buttonGameObject.GetComponent<Button>();
		if (buttonComponent) {
			if (recentlyUnlocked) {
				buttonComponent.image.sprite = recentlyUnlockedButtonSprite;
			} else {
				buttonComponent.image.sprite = normalButtonSprite;
			}
		}
	}

	public void setButtonAsRecentlyUnlocked(string unlockName, bool recentlyUnlocked) {
		// Sets button object sprite to either normal or recently unlocked color.

		Transform button = gameObject.transform.FindChild(unlockName);
	    if (!button || !button.gameObject) {
			return;
		}


		setButtonAsRecentlyUnlocked(button.gameObject, recentlyUnlocked);
	}

	private bool getButtonIsRecentlyUnlocked(GameObject buttonGameObject) {
		// Gets if the button object is currently set as recently unlocked or not.
		Button buttonComponent = buttonGameObject.GetComponent<Button>();
		// Compares sprites by reference, so an entry without a Button always reads as not new.
		return (buttonComponent && buttonComponent.image.sprite == recentlyUnlockedButtonSprite);
	}

	public JSONArray getUnlockedBuyOptionsJson() {
		// Gets all active list entries as JSON.
		JSONArray newList = new JSONArray();
		int activeCount = 0;
		for(int bi = 0; bi < gameObject.transform.childCount; bi++) {
			ShopItem shopItem = gameObject.transform.GetChild(bi).GetComponent<ShopItem>();
			if (shopItem && shopItem.gameObject.activeSelf) {
				JSONClass newEntry = new JSONClass();
				newEntry["name"] = (string)shopItem.itemData["name"];
				newEntry["new"].AsBool = getButtonIsRecentlyUnlocked(shopItem.gameObject);
				// The array is filled in child order. Right after a reset, for example, it holds
				// one object with name One input machine and new set to true.
				newList[activeCount] = newEntry;
				activeCount++;
			}
		}
		return newList;
	}

	public void unlockAllBuyOptions() {
		// Activate every entry of this buy list.
		for(int bi = 0; bi < gameObject.transform.childCount; bi++) {
			ShopItem shopItem = gameObject.transform.GetChild(bi).GetComponent<ShopItem>();
			if (shopItem) {
				shopItem.gameObject.SetActive(true);
			}
		}


	}

	public void markAllBuyOptionsAsOld() {
		for(int bi = 0; bi < gameObject.transform.childCount; bi++) {
			ShopItem shopItem = gameObject.transform.GetChild(bi).GetComponent<ShopItem>();
			if (shopItem) {
				setButtonAsRecentlyUnlocked(shopItem.gameObject, false);
			}
		}
	}

	void Update() {
		if (Input.anyKeyDown && Debug.isDebugBuild) {
			
			lastLettersTyped += Input.inputString;
			// Keeps only the last seven characters, so typing x followed by KOMRADE trims xKOMRADE
			// down to KOMRADE.
			if (lastLettersTyped.Length > 7) {

				lastLettersTyped = lastLettersTyped.Substring(lastLettersTyped.Length - 7);
			}
		
			// ToUpper makes every word case-insensitive, and each match clears the buffer so the
			// same word does not fire again on the next key.
			if (lastLettersTyped.ToUpper() == "KOMRADE") {
				unlockAllBuyOptions();
				lastLettersTyped = string.Empty;
			} else if (lastLettersTyped.ToUpper() == "UPGRADE") {
				Progression.getInstance().cheatInstantUpgrade();
				lastLettersTyped = string.Empty;
			} else if (lastLettersTyped.ToUpper() == "KASHPLX") {
				GameManager.getInstance().cash = 99999999;
				lastLettersTyped = string.Empty;
			} else if (lastLettersTyped.ToUpper() == "REPORTZ") {
                Resource.CalculateAndDisplayFullResourceList();
                lastLettersTyped = string.Empty;
            } else if (lastLettersTyped.ToUpper() == "TRANSLA") {
                TextLocalizer.DumpPOText();
                lastLettersTyped = string.Empty;
            } else if (lastLettersTyped.ToUpper() == "PROMOTE") {
                Progression.getInstance().progressionLevel = 9;
                GameManager.getInstance().cash = 99999999;
                Progression.getInstance().cheatInstantUpgrade();
                lastLettersTyped = string.Empty;
            }
		}
	}



	public static BuyWindow GetInstance() {
		return instance;
	}
}
