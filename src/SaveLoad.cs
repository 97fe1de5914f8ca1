/*
 * Saves and restores the whole game state. The managers' values, the map, the camera and every
 * ItemData object go into one JSON string, which is compressed. That string is then either
 * encrypted into one of two alternating PlayerPrefs slots, or posted to the web API with a CRC
 * checksum. Loading runs the chain backwards and resets through NewGame before applying the saved
 * values. GameDataInit is the startup entry point: it loads a save or starts a new game, asks the
 * server whether its save count is higher, and starts a 30-second local auto-save loop. The field
 * localCloudSaveNum links these parts, holding the server save count last seen and stored beside
 * each local save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SevenZip;
using SimpleJSON;
using UnityEngine;

public class SaveLoad : MonoBehaviour
{

	/// <summary>
	/// The two slots are written in turn, so the previous save stays whole while the next one is
	/// written. The pointer key holds 1 when slot A has the newest save and 0 when slot B does.
	/// </summary>
	private const string SAVE_GAME_PREFS_KEY_A = "GameSave_A";
	private const string SAVE_GAME_PREFS_KEY_B = "GameSave_B";
	private const string SAVE_GAME_PREFS_KEY_POINTER = "GameSave_Pointer";
	/// <summary>
	/// Seconds between the local-only saves made by AutoSave.
	/// </summary>
	public const float autoSaveInterval = 30;

	/// <summary>
	/// The server-side save count as this device last knew it. It is written beside each local save
	/// under "cloudSaveNum" and compared with the server's count to decide whether to offer a cloud
	/// load.
	/// </summary>
	private int localCloudSaveNum = 0;

	/// <summary>
	/// Guards GameDataInit, so a second call neither loads twice nor starts a second AutoSave loop.
	/// </summary>
	private bool attemptedAutoload = false;

	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Runs only once, even if called again. It loads the local save or starts a new game, then
	/// starts the online comparison, the auto-save loop, the inventory sync and the item drop checks.
	/// </summary>
	public void GameDataInit(){
		if (!attemptedAutoload) {
			attemptedAutoload = true;
			
			// Read first, so a local save made before (or without) the startup comparison keeps
			// the online save count stored beside it.
			localCloudSaveNum = PlayerPrefs.GetInt ("cloudSaveNum");

			//Try local load; an unreadable save starts a new game
			if (!HasLocalSave () || !LoadGameLocal ()) {
				// NewGame also runs when a slot exists but loading fails. A save that was partly
				// applied before failing is therefore reset rather than left half-loaded.
				NewGame();
			}

			UIManager.instance.loadingPanel.SetActive(false);

			//Prepare first cloud load flag, so game can download save from cloud, if a newer one is stored on web-server
			TriggerCloudLoadComparison ();

			//Start the auto-save IEnumerator
			StartCoroutine (AutoSave ());

			//Load the inventory from the server.
			InventoryManager.GetInstance ().SyncInventoryWithServer ();

			UnlockItemDrop.instance.BeginCheckUnlock ();
		}

	}
    	
	
	void OnGUI ()
	{
	}

	/// <summary>
	/// Always saves locally and also saves to the cloud unless the game is offline; it never quits.
	/// </summary>
	public void ManualSaveGame(){
		
		SaveGame (!GameManager.getInstance ().getOffline (), true, false);

		
	}

	

	/// <summary>
	/// Serializes the state once and hands the same compressed string to both targets. It returns
	/// only the local result, because a cloud save runs as a coroutine and reports its outcome
	/// later through popups. With toLocal false it returns true even though nothing was stored. Any
	/// exception while building the state returns false, and nothing is written.
	/// </summary>
	public bool SaveGame (bool toCloud, bool toLocal, bool quitAfterSave)
	{

		try 
		{
			System.Diagnostics.Stopwatch uncompressedBenchmark = new System.Diagnostics.Stopwatch();
			uncompressedBenchmark.Start();

			string gameStateJsonString = CurrentGameStateToString ();

			
			int gameSaveSizeUncompressed = gameStateJsonString.Length;

			//Compression
			gameStateJsonString = LZFCompression.CompressString(gameStateJsonString);

			uncompressedBenchmark.Stop();



			int gameSaveSizeCompressed = gameStateJsonString.Length;
			float compressionRatio = 1 - (float)gameSaveSizeCompressed / gameSaveSizeUncompressed;




		
			bool localResult = true;

			if(toLocal)
			{
				localResult = SaveGameLocal(gameStateJsonString);
			}

			if (toCloud)
			{
				StartCoroutine (SaveGameCloud (gameStateJsonString, quitAfterSave));
			}


			// When toCloud is false or userID is 0, the app quits here without waiting for any
			// request. Otherwise quitting is left to SaveGameCloud, which quits only after the
			// server reports success, so a failed cloud save keeps the game open.
			if ((!toCloud || GameManager.getInstance ().userID == 0) && quitAfterSave == true)
			{
				UIManager.instance.ToggleWaitPanel(false);

				Application.Quit ();
			}

			return localResult; 


		} catch (Exception e) {
			Debug.LogWarning ("Problem saving: " + e.Message);
			
			return false;
		}
		


	}

	/// <summary>
	/// Writes to the slot the pointer does not name, then flips the pointer. Trace: with no pointer
	/// yet, A counts as newest, so B is written and 0 is stored. The next call reads 0, writes A
	/// and stores 1. The pointer changes only after SetString returns, so an exception while
	/// writing leaves it on the older, complete slot.
	/// </summary>
	public bool SaveGameLocal(string binarySave)
	{

	

		try {
		
			//Toggle backup, option "A" or option "B"
			bool slotAIsNewest = true;
			if (PlayerPrefs.HasKey (SAVE_GAME_PREFS_KEY_POINTER)) {
				slotAIsNewest = PlayerPrefs.GetInt (SAVE_GAME_PREFS_KEY_POINTER) == 1;
				
			}

			string prefKeyToUse = "";
			if (slotAIsNewest) {
				prefKeyToUse = SAVE_GAME_PREFS_KEY_B;
			
			} else {
				prefKeyToUse = SAVE_GAME_PREFS_KEY_A;
			
			}




			
			
			//Encryption
			int markIII = 0;
			double markIV = (markIII + 53) * 0.99;
			// The key here is always derived from 0, the same derivation as the fallback attempt
			// in LoadGameLocal.
			string encrypted = EncryptDecrypt.Encrypt (binarySave, MD5.MD5Sum(markIV.ToString()));

		




			PlayerPrefs.SetString (prefKeyToUse, encrypted);

			PlayerPrefs.SetInt (SAVE_GAME_PREFS_KEY_POINTER, Convert.ToInt32 (!slotAIsNewest));

			// Stores the server save count with this save, so the next startup comparison uses the
			// count that belongs to this state.
			PlayerPrefs.SetInt ("cloudSaveNum", localCloudSaveNum);

			return true;

			
		} catch (Exception e) {
			Debug.LogWarning ("Problem saving locally. " + e.Message);
			return false;
		}
		
	}

	/// <summary>
	/// Posts the compressed save with its checksum and, on success, records the server's new save
	/// count.
	/// </summary>
	private IEnumerator SaveGameCloud (string binarySave, bool quitAfterSave)
	{

		// The checksum covers the ASCII bytes of the compressed string and is sent as eight
		// lowercase hex digits; a CRC of 255 becomes "000000ff". DownloadAndLoadCloudAction
		// recomputes it the same way when downloading.
		byte[] rawData = System.Text.Encoding.ASCII.GetBytes(binarySave);
		uint checksumInt = CRC.CalculateDigest(rawData, 0, (uint)rawData.Length);
		string checksumString = String.Format("{0:x8}", checksumInt);
	


		WWWForm form = new WWWForm ();
		form.AddField("action", "saveGame");
		form.AddField("locale", S.GetLocale () + ".utf8");
		form.AddField ("userID", GameManager.getInstance ().userID);
		form.AddField ("token", GameManager.getInstance ().authToken);
		form.AddField ("shardID", GameManager.getInstance ().shardID);
		form.AddField ("saveData", binarySave);
		form.AddField("checksum", checksumString);



		
		WWW request = new WWW (GameManager.getInstance().GetWebApiUrl(), form);
		yield return request; // Wait until the download is done


		// The wait panel is hidden on every outcome, errors included, before any popup appears.
		UIManager.instance.ToggleWaitPanel(false);
		



		// On a transport error nothing local changes and quitAfterSave is not honored, so the
		// player sees the alert instead of the app closing.
		if (!String.IsNullOrEmpty (request.error)) {
			UIManager.instance.popupAlert(S._("Error communicating with server!")
			                              + "\n\n"
			                              + S._("Error during cloud save (only affects cloud save, local save is OK)")
			                              
			                              + "\n\n"
			                              + S._("Please double check you do not have any firewalls or internet safety filters enabled.")
			                              + "\n\n"
			                              + "Error:  " + request.error);

			
		}
		
		else {

			try
			{
				JSONNode resultJson = JSON.Parse(request.text);
				if(resultJson["success"].AsBool){
					// Both the stored pref and the field take the server's count, so later local
					// saves and the startup comparison agree with the server.
					PlayerPrefs.SetInt ("cloudSaveNum", resultJson["numTimesSaved"].AsInt);
					localCloudSaveNum = resultJson["numTimesSaved"].AsInt;



					if(quitAfterSave){
						Application.Quit();
					}


				}else{
					UIManager.instance.popupAlert(S._("Error during cloud save (only affects cloud save, local save is OK)")
					                              + "\n\n"
					                              + (string)resultJson["error"]
					                              );

					UIManager.instance.waitPanel.SetActive(false);
					
				}

			}catch(Exception myEx){
				
				// Any exception from parsing the reply lands here, and the raw server text is
				// shown to the player.
				UnityEngine.Debug.Log("Caught exception: " + myEx.Message);
				UIManager.instance.popupAlert(S._("Error communicating with server!")
				                              + "\n\nCould not parse JSON.  "
				                              + S._("Please double check you do not have any firewalls or internet safety filters enabled.")
				                              + "\n\nThis is the text returned from the server:\n" + request.text
				                              );
			}
		}

	}


	/// <summary>
	/// Reads the slot the pointer names and tries two keys in turn: one derived from the current
	/// userID, then one derived from 0, the form SaveGameLocal writes. Each attempt decrypts,
	/// decompresses and hands off to LoadGameFromString. The second attempt runs only when the
	/// first throws; a false return from LoadGameFromString is returned directly. With no pointer
	/// key, the method returns false without reading a slot.
	/// </summary>
	public bool LoadGameLocal ()
	{





		try {



			bool slotAIsNewest = true;
			if (PlayerPrefs.HasKey (SAVE_GAME_PREFS_KEY_POINTER)) {
				slotAIsNewest = PlayerPrefs.GetInt (SAVE_GAME_PREFS_KEY_POINTER) == 1;
				
			} else {
				return false;
			}




			string prefKeyToUse = "";
			// Unlike SaveGameLocal, loading reads the slot the pointer names: 1 gives A and 0
			// gives B.
			if (slotAIsNewest) {
				prefKeyToUse = SAVE_GAME_PREFS_KEY_A;
				
			} else {
				prefKeyToUse = SAVE_GAME_PREFS_KEY_B;
				
			}
	


			//Encryption
			int markIII = GameManager.getInstance().userID;
			double markIV = (markIII + 53) * 0.99;
			string decrypted = EncryptDecrypt.Decrypt (PlayerPrefs.GetString (prefKeyToUse), MD5.MD5Sum(markIV.ToString()));
			
			//Decompression
			string decompressed = LZFCompression.DecompressString(decrypted);


			return LoadGameFromString(decompressed);



		} catch (Exception e) {
			Debug.LogWarning ("Couldn't load savefile (Method 1) ! " + e.Message );

		}


		//Fall back to the fixed key
		try 
		{
				//Toggle backup, option "A" or option "B"
				bool slotAIsNewest = true;
				if (PlayerPrefs.HasKey (SAVE_GAME_PREFS_KEY_POINTER)) {
					slotAIsNewest = PlayerPrefs.GetInt (SAVE_GAME_PREFS_KEY_POINTER) == 1;
					
				} else {
					return false;
				}

				

				string prefKeyToUse = "";
				if (slotAIsNewest) {
					prefKeyToUse = SAVE_GAME_PREFS_KEY_A;
					
				} else {
					prefKeyToUse = SAVE_GAME_PREFS_KEY_B;
					
				}




				//Encryption
				int markIII = 0;
				double markIV = (markIII + 53) * 0.99;
				string decrypted = EncryptDecrypt.Decrypt (PlayerPrefs.GetString (prefKeyToUse), MD5.MD5Sum(markIV.ToString()));
				
				//Decompression
				string decompressed = LZFCompression.DecompressString(decrypted);
				
				
				return LoadGameFromString(decompressed);
				
				
				
			} catch (Exception e) {
				Debug.LogWarning ("Couldn't load savefile (Method 2) ! " + e.Message );

				return false;
			}

	}

	/// <summary>
	/// Builds the JSON from the live singletons and scene objects. Cash, progression level and
	/// national spirit are stored as text; the loader parses cash and spirit back with ulong.Parse
	/// and reads the level with AsInt.
	/// </summary>
	private string CurrentGameStateToString ()
	{

		//Record the current game state to a JSON string for saving in PlayerPrefs

		/* JSON format *  **
		 * {
		 *  "playerCash" : "",
		 *  "progressionLevel" : "",
		 *  "diskLaunchersSold" : 0,
		 *  "copperTinSold" : 0,
		 *  "blunderbussSold" : 0,
		 *  "phaseTwoWeaponsSold" : 0,
		 *  "phaseThreeWeaponsSold" : 0,
		 *  "goal" : "",
		 *  "timesPromoted" : 0,
		 *  "map" : "(complex string 16x12)",
		 *  "hasPanned" : false,
		 *  "hasZoomed" : false,
		 *  "hasBoughtMachine" : false,
		 *  "nationalSpirit" : "0",
		 *  "camera" : {
		 *     "x" : 0.0,
		 *     "y" : 0.0,
		 *     "size" : 0.0
		 *  },
		 *  "gameBuild" : 0,
		 *  "masterVolume" : 1.0,
		 *  "ageBoosts" : [
		 *    { "packId" : 0, "boostLevel" : 0 }
		 *  ],
		 *  "builtItems" : [
		 *    {
		 *    	"resourceType" : 0,
		 *      "prefabName" : "",
		 *      "inventoryTypeID" : 0,
		 *      "resourceQuantity" : 0,
		 *      "x" : 0.0,
		 *      "y" : 0.0,
		 *      "rotation" : 0.0
		 *    }
		 * ],
		 * "buyUnlocks" : [
		 * 	{ "name" : ""},
		 *  { "new" : false}
		 * ],
		 * "resourcesCreated" : [
		 *  { "resourceID" : 0, "numCreated" : 0 }
		 * ]
		 * }
		 * */


		JSONClass ro = new JSONClass ();
		ro ["playerCash"] = GameManager.getInstance ().cash.ToString ();
		ro ["progressionLevel"] = Progression.getInstance ().progressionLevel.ToString ();

		ro ["diskLaunchersSold"].AsInt = Progression.getInstance ().diskLaunchersSold;
		ro ["copperTinSold"].AsInt = Progression.getInstance ().copperTinSold;
		ro ["phaseTwoWeaponsSold"].AsInt = Progression.getInstance ().phaseTwoWeaponsSold;
		ro ["phaseThreeWeaponsSold"].AsInt = Progression.getInstance ().phaseThreeWeaponsSold;

		ro ["goal"] = Progression.getInstance ().goal;
		ro ["timesPromoted"].AsInt = Progression.getInstance ().timesPromoted;


		// The map is embedded in FloorGenerator's own string form and handed back unchanged to
		// FloorGenerator.Load.
		ro ["map"] = FloorGenerator.instance.SaveToString ();

		ro ["hasPanned"].AsBool = Progression.getInstance ().hasPanned;
		ro ["hasZoomed"].AsBool = Progression.getInstance ().hasZoomed;
		ro ["hasBoughtMachine"].AsBool = Progression.getInstance ().hasBoughtMachine;
		ro ["blunderbussSold"].AsInt = Progression.getInstance ().blunderbussSold;

		ro ["nationalSpirit"] = NationalSpirit.GetInstance ().nationalSpirit.ToString ();

		ro ["ageBoosts"] = Progression.getInstance ().AgeBoostsToJSON ();



		// FindObjectOfType returns a single Camera, and loading uses the same lookup, so both
		// sides act on whichever camera Unity returns.
		Camera cam = FindObjectOfType<Camera>();
		ro ["camera"] ["x"].AsFloat = cam.transform.position.x;
		ro ["camera"] ["y"].AsFloat = cam.transform.position.y;
		ro ["camera"] ["size"].AsFloat = cam.orthographicSize;






		// gameBuild is written only when a BuildNumber object exists; LoadGameFromString does not
		// read it back.
		BuildNumber bn = FindObjectOfType<BuildNumber>();
		if (bn) {
			ro ["gameBuild"].AsInt = bn.buildcount;
		}

		ro ["masterVolume"].AsFloat = AudioListener.volume;



		int jsonBuildIndex = 0; //Iterates through each item we need to build when reloading the game


		ItemData[] allDataObjects = FindObjectsOfType<ItemData>();
		
		
		foreach (ItemData data in allDataObjects)
		{
			// resourceType is first taken from ItemData. For boxes and loose resources it is then
			// overwritten below by the type held in their own component.
			ro["builtItems"][jsonBuildIndex]["resourceType"].AsInt = (int)data.resourceType;
			ro["builtItems"][jsonBuildIndex]["prefabName"] = data.prefabName;
			// inventoryTypeID is omitted when there is no inventory information; the loader checks
			// whether it is present before recreating ItemInformation.
			if(data.inventoryInformation != null){
				ro["builtItems"][jsonBuildIndex]["inventoryTypeID"].AsInt = data.inventoryInformation.type;
			}
			
			if(data.prefabName == "Entities/box"){

				BoxContainer boxContainer = data.GetComponent<BoxContainer>();

				ro["builtItems"][jsonBuildIndex]["resourceQuantity"].AsInt = boxContainer.resourceQuantity;
				ro["builtItems"][jsonBuildIndex]["resourceType"].AsInt = (int)boxContainer.resourceType;
				
			}else if(data.prefabName == "resource"){
				
				Resource res = data.GetComponent<Resource>();
				ro["builtItems"][jsonBuildIndex]["resourceType"].AsInt = (int)res.type;
				
			}
			
			
			// Only x, y and the z rotation are kept; the loader places every item at z = 0.
			ro["builtItems"][jsonBuildIndex]["x"].AsFloat = data.transform.position.x;
			ro["builtItems"][jsonBuildIndex]["y"].AsFloat = data.transform.position.y;
			ro["builtItems"][jsonBuildIndex]["rotation"].AsFloat = data.transform.rotation.eulerAngles.z;
			
			jsonBuildIndex++;
		}

		if (BuyWindow.GetInstance ()) {
			ro["buyUnlocks"] = BuyWindow.GetInstance().getUnlockedBuyOptionsJson();
		}

		

		// Each count is saved with its index as resourceID. For example, resourcesCreated[3] = 7
		// becomes { "resourceID": 3, "numCreated": 7 }.
		for (int i = 0; i < Resource.resourcesCreated.Length; i++) {

			JSONClass countRo = new JSONClass();

			countRo["resourceID"].AsInt = i;
			countRo["numCreated"].AsInt = Resource.resourcesCreated[i];
		

			ro["resourcesCreated"][i] = countRo;
		}





		return ro.ToString();
	}

	/// <summary>
	/// Parses first, then resets everything through NewGame and applies the saved values on top.
	/// Any exception, such as a bad number or a prefab that Resources.Load cannot find, is logged
	/// and returns false. By then the reset may already have happened, which is why callers either
	/// start a new game or reload a snapshot.
	/// </summary>
	private bool LoadGameFromString (string rawString)
	{




		//Interpret json string and restore game data.


		try {


			
			JSONNode j = JSON.Parse (rawString);



			NewGame();
		


			// Cash and spirit were saved as strings and are parsed as ulong; a missing or
			// non-numeric value throws and fails the whole load.
			GameManager.getInstance ().cash = ulong.Parse(j ["playerCash"]);
		
			Progression.getInstance ().progressionLevel = j ["progressionLevel"].AsInt;

			Progression.getInstance ().diskLaunchersSold = j ["diskLaunchersSold"].AsInt;
			Progression.getInstance ().copperTinSold = j ["copperTinSold"].AsInt;
			Progression.getInstance ().blunderbussSold = j ["blunderbussSold"].AsInt;
			Progression.getInstance ().phaseTwoWeaponsSold = j ["phaseTwoWeaponsSold"].AsInt;
			Progression.getInstance ().phaseThreeWeaponsSold = j ["phaseThreeWeaponsSold"].AsInt;

			Progression.getInstance ().goal = j ["goal"];
			
			Progression.getInstance ().timesPromoted = j ["timesPromoted"].AsInt;

			Progression.getInstance ().hasPanned = j ["hasPanned"].AsBool;
			Progression.getInstance ().hasZoomed = j ["hasZoomed"].AsBool;
			Progression.getInstance ().hasBoughtMachine = j ["hasBoughtMachine"].AsBool;

			NationalSpirit.GetInstance ().nationalSpirit = ulong.Parse(j ["nationalSpirit"]);
		
			FloorGenerator.instance.Load (j ["map"]);

			
			Progression.getInstance ().LoadAgeBoostsFromJSON (j ["ageBoosts"].AsArray);



			Camera cam = FindObjectOfType<Camera>();
			cam.transform.position = new Vector3 (
				j ["camera"] ["x"].AsFloat,
				j ["camera"] ["y"].AsFloat,
				cam.transform.position.z);
			cam.orthographicSize = j ["camera"] ["size"].AsFloat;

			// Volume is applied only when the save has a masterVolume entry; a save without one
			// leaves the current volume.
			if (j["masterVolume"] != null) {
				AudioListener.volume = j["masterVolume"].AsFloat;
			}
			
			

			// NewGame hid the locked menu buttons, so the ones the restored progress has earned
			// are shown again here. The list appears at one promotion or level 6, buy and sell
			// from level 2, and promote from level 11.
			if (Progression.getInstance().timesPromoted >= 1 || Progression.getInstance().progressionLevel >= 6)
			{
				MainMenuButtonToggler.instance.ShowMenuButton("MenuButton List");
			}
			

			//TIER 1: BUY
			if (Progression.getInstance().progressionLevel >= 2)
			{
				MainMenuButtonToggler.instance.ShowMenuButton("MenuButton Buy");
				MainMenuButtonToggler.instance.ShowMenuButton("MenuButton Sell");
			}

			//TIER 7: PROMOTE
			if (Progression.getInstance().progressionLevel >= 11)
			{
				MainMenuButtonToggler.instance.SetPromoteButtonVisible(true);
			}



			MainMenuButtonToggler.instance.UpdateTurboVisibilityDependingOnProgression();
			

			MainMenuButtonToggler.instance.UpdateShopVisibilityDependingOnProgression();



		




			// Each saved item is rebuilt from its Resources path, placed at z = 0, turned about
			// the z axis, and given a new ItemData so the next save finds it again.
			foreach (JSONNode builtItem in j["builtItems"].AsArray) {
				GameObject instance = (GameObject) Instantiate(Resources.Load(builtItem["prefabName"]),
				                                               new Vector3(builtItem["x"].AsFloat, builtItem["y"].AsFloat, 0f),
				                                               Quaternion.AngleAxis(builtItem["rotation"].AsFloat, Vector3.forward));
				ItemData data = instance.AddComponent<ItemData>();
				
				data.resourceType = (Resource.ResourceType)builtItem["resourceType"].AsInt;
				data.prefabName = builtItem["prefabName"];

				if(builtItem["inventoryTypeID"] != null){
					data.inventoryInformation = new InventoryManager.ItemInformation();
					data.inventoryInformation.type = builtItem["inventoryTypeID"].AsInt;
				}

				
				// Resource and box components take their type from the saved entry, and the box
				// also takes its quantity, matching the overrides in CurrentGameStateToString.
				if(builtItem["prefabName"] == "resource"){
					Resource res = instance.GetComponent<Resource>();
					res.setResourceType((Resource.ResourceType)builtItem["resourceType"].AsInt, false);
				
					
				}else if(builtItem["prefabName"] == "Entities/box"){

					BoxContainer boxContainer = instance.GetComponent<BoxContainer>();
					boxContainer.resourceQuantity = builtItem["resourceQuantity"].AsInt;
					boxContainer.resourceType = (Resource.ResourceType) builtItem["resourceType"].AsInt;
				}
				
			}


			foreach (JSONNode buyOption in j["buyUnlocks"].AsArray) {

				BuyWindow.GetInstance().unlockBuyOption(buyOption["name"]);

			}

			//Done after buy options are unlocked to ensure that we don't mark the "unlocked" buttons as "old".

			BuyWindow.GetInstance().markAllBuyOptionsAsOld();



			// The second pass re-flags only entries saved with new = true, after
			// markAllBuyOptionsAsOld has cleared the flags set while unlocking.
			foreach (JSONNode buyOption in j["buyUnlocks"].AsArray) {
				
				if(buyOption["new"].AsBool){
					BuyWindow.GetInstance().setButtonAsRecentlyUnlocked(buyOption["name"], true);
				}
				
				
			}



			// Counts are written back by resourceID. An id outside Resource.resourcesCreated
			// throws and fails the load, so the array must be at least as long as it was when the
			// save was made.
			JSONArray saveResourcesCreatedArray = j ["resourcesCreated"].AsArray;
			if ((JSONNode)saveResourcesCreatedArray != null) {

				foreach (JSONNode rscCountJson in saveResourcesCreatedArray) {
					Resource.resourcesCreated [rscCountJson["resourceID"].AsInt] = rscCountJson["numCreated"].AsInt;
				}
			}




			

			return true;
			
		} catch (Exception e) {

			Debug.LogError("Could not load savefile! " + e.ToString());
			
			return false;
		}


	}




	/// <summary>
	/// Resets the running game without touching the stored slots; the next save, manual or
	/// automatic, then writes the fresh game over the older slot.
	/// </summary>
	public void NewGameViaMenu()
	{

		NewGame ();

	}

	/// <summary>
	/// Shows the wait panel before saving; SaveGame or SaveGameCloud hides it again. The app quits
	/// once the local save is done and, when online, once the server confirms.
	/// </summary>
	public void SaveAndQuit()
	{


		UIManager.instance.waitPanel.SetActive (true);

			

		SaveGame(!GameManager.getInstance().getOffline(),true, true);





	}


	/// <summary>
	/// Static, so it acts only through the singletons. It sets cash to 1000, zeroes the counters,
	/// resets the goal text, age boosts, buy options, locked menu buttons and the floor, and
	/// destroys every ItemData object in the scene. Destroy takes effect at the end of the frame,
	/// so objects removed here can still be found by FindObjectsOfType in the same frame.
	/// </summary>
	public static void NewGame(){


		

		GameManager.getInstance().cash = 1000;
		Progression.getInstance().progressionLevel = 0;
		Progression.getInstance().diskLaunchersSold = 0;
		Progression.getInstance().copperTinSold = 0;
		Progression.getInstance().blunderbussSold = 0;
		Progression.getInstance().phaseTwoWeaponsSold = 0;
		Progression.getInstance().phaseThreeWeaponsSold = 0;
		
		Progression.getInstance().goal = S._(Progression.PAN_SCREEN_INSTRUCTIONS);
		
		Progression.getInstance().timesPromoted = 0;
		
		Progression.getInstance().hasZoomed = false;
		Progression.getInstance().hasPanned = false;
		Progression.getInstance().hasBoughtMachine = false;

		NationalSpirit.GetInstance().nationalSpirit = 0;




		Progression.getInstance().ResetAgeBoosts ();



		
		ItemData[] allDataObjects = FindObjectsOfType<ItemData>();
		
		foreach (ItemData itemData in allDataObjects)
		{
			
			GameObject.Destroy(itemData.gameObject);
		}






		BuyWindow.GetInstance().resetBuyOptionsToNewGame ();
				
				
		
		
		MainMenuButtonToggler.instance.HideInitiallyLockedMainMenuButtons();


		FloorGenerator.instance.ResetFloorToNewGame();
	

		
	}



	public bool HasLocalSave(){

		// Only the pointer key is checked. It is written after the slot string, so its presence
		// means at least one slot write completed.
		return PlayerPrefs.HasKey (SAVE_GAME_PREFS_KEY_POINTER);

	}


	/// <summary>
	/// Runs until this component's coroutines stop. Each pass saves locally only; in this class
	/// only ManualSaveGame and SaveAndQuit send saves to the cloud.
	/// </summary>
	IEnumerator AutoSave(){

		while (true) {

			yield return new WaitForSeconds(autoSaveInterval);
			SaveGame(false, true, false);


		}


	}

	/// <summary>
	/// Skipped entirely while offline, so the cloud load panel cannot appear and attemptGoOnline is
	/// not called from here.
	/// </summary>
	public void TriggerCloudLoadComparison(){
		if(!GameManager.getInstance().getOffline())
		{
			StartCoroutine(CheckCloudGameMetadataVersusLocal());
		}
	}

	/// <summary>
	/// Asks the server only for its save count. If that count is higher than the local one, for
	/// example 5 on the server against 4 stored here, the cloud load panel offers
	/// DownloadAndLoadCloud; an equal or lower count changes nothing. A transport or parse failure
	/// switches the game offline, and an expired token sends the player back to the login panel.
	/// </summary>
	IEnumerator CheckCloudGameMetadataVersusLocal ()
	{


		WWWForm form = new WWWForm ();
		form.AddField("action", "loadMetadata");
		form.AddField("locale", S.GetLocale () + ".utf8");
		form.AddField ("userID", GameManager.getInstance ().userID);
		form.AddField ("token", GameManager.getInstance ().authToken);
		form.AddField ("shardID", GameManager.getInstance ().shardID);

		
		WWW request = new WWW (GameManager.getInstance().GetWebApiUrl(), form);
		yield return request; // Wait until the download is done


		
		
		
		if (!String.IsNullOrEmpty (request.error)) {
			UIManager.instance.popupAlert(S._("Error communicating with server!")
			                              + "\n\n"
			                              + S._("Please double check you do not have any firewalls or internet safety filters enabled.")
			                              + "\n\n"
			                              + "Error:  " + request.error);


			GameManager.getInstance().goOffline();
			
		}
		
		else {

			try
			{
				JSONNode resultJson = JSON.Parse(request.text);
				if(resultJson["success"].AsBool){

					// Re-reads the stored count rather than trusting the field, falling back to 0
					// when none was stored. A device that never saved to the cloud is therefore
					// offered any server save with a count above 0.
					localCloudSaveNum = 0;
					if (PlayerPrefs.HasKey ("cloudSaveNum")) {
						localCloudSaveNum = PlayerPrefs.GetInt ("cloudSaveNum");
					}
								
					int serverMostRecentSave = resultJson["numTimesSaved"].AsInt;
						
					if (serverMostRecentSave > localCloudSaveNum) {
						UIManager.instance.cloudLoadPanel.SetActive(true);
							
					}

					// Going online and mod sync start only after a successful metadata reply.
					GameManager.getInstance().attemptGoOnline();

					ModSync.getInstance().setReadyForModSync();
					


				}else{
					if((string)resultJson["errorCode"] == "BAD_TOKEN"){
						UIManager.instance.popupAlert(S._("Your login credentials have expired.  Please log in again."));
						UIManager.instance.ToggleGameUI(false);
						UIManager.instance.loginPanel.SetActive(true);
					}else{
						UIManager.instance.popupAlert("Error during cloud metadata check:\n\n"
				                              + (string)resultJson["error"]
				                              );
					}

				}

			}catch(Exception myEx){
				
				UnityEngine.Debug.Log("Caught exception: " + myEx.Message);
				UIManager.instance.popupAlert(S._("Error communicating with server!")
				                              + "\n\nCould not parse JSON.  "
				                              + S._("Please double check you do not have any firewalls or internet safety filters enabled.")
				                              + "\n\nThis is the text returned from the server:\n" + request.text
				                              );

				GameManager.getInstance().goOffline();


			}
		}
		

		
	}


	public void DownloadAndLoadCloud(){


		// Runs the download as a coroutine, so waiting for the request does not block the frame.
		StartCoroutine(DownloadAndLoadCloudAction() );
	}


	/// <summary>
	/// Downloads the server save, compares its checksum with the one the server returns, and loads
	/// it. Before loading, the current state is serialized so that a save which fails to load can
	/// be put back. On either failure the cloud load panel reopens for another try. On success the
	/// field takes the server's count, and the next local save stores it.
	/// </summary>
	IEnumerator DownloadAndLoadCloudAction()
	{
		
		UIManager.instance.cloudLoadPanel.SetActive(false);
		UIManager.instance.waitPanel.SetActive(true);
		
		WWWForm form = new WWWForm ();
		form.AddField("action", "load");
		form.AddField("locale", S.GetLocale () + ".utf8");
		form.AddField ("userID", GameManager.getInstance ().userID);
		form.AddField ("token", GameManager.getInstance ().authToken);
		form.AddField ("shardID", GameManager.getInstance ().shardID);

		
		
		WWW request = new WWW (GameManager.getInstance().GetWebApiUrl(), form);
		yield return request; // Wait until the download is done
		
		
		UIManager.instance.waitPanel.SetActive(false);
		
		
		
		if (!String.IsNullOrEmpty (request.error)) {
			UIManager.instance.popupAlert(S._("Error communicating with server!")
			                              + "\n\n"
			                              + S._("Please double check you do not have any firewalls or internet safety filters enabled.")
			                              + "\n\n"
			                              + "Error:  " + request.error);
			
			
		}
		
		else {
			
			try
			{

				

				JSONNode resultJson = JSON.Parse(request.text);
				if(resultJson["success"].AsBool){
					
					string file = resultJson["file"];



					byte[] rawData = System.Text.Encoding.ASCII.GetBytes(file);



					uint checksumInt = CRC.CalculateDigest(rawData, 0, (uint)rawData.Length);
	

					string checksumString = String.Format("{0:x8}", checksumInt);
					string cloudChecksum = resultJson["checksum"];



				

					// A mismatch loads nothing. For example, a local CRC "0a1b2c3d" against a
					// server "0a1b2c3e" leaves the current game untouched.
					if(checksumString != cloudChecksum){
						UIManager.instance.popupAlert("Savefile was corrupted during transfer.  Please try download again.");
						UIManager.instance.cloudLoadPanel.SetActive(true);
					}else{
						

						string gameStateJsonString = LZFCompression.DecompressString(file);
						// A save that fails to load puts the current game back, as on a mismatch.
						string currentGameState = CurrentGameStateToString();
						if(!LoadGameFromString(gameStateJsonString)){
							LoadGameFromString(currentGameState);
							UIManager.instance.popupAlert("Savefile could not be loaded.  Please try download again.");
							UIManager.instance.cloudLoadPanel.SetActive(true);
						}else{
						
						localCloudSaveNum = resultJson["numTimesSaved"].AsInt;
						
						GameManager.getInstance().attemptGoOnline();
						}
					}
				}else{
					if((string)resultJson["errorCode"] == "BAD_TOKEN"){
						UIManager.instance.popupAlert(S._("Your login credentials have expired.  Please log in again."));
						UIManager.instance.ToggleGameUI(false);
						UIManager.instance.loginPanel.SetActive(true);
					}else{
						UIManager.instance.popupAlert("Error during cloud metadata check:\n\n"
						                              + (string)resultJson["error"]
						                              );
					}
					
				}
				
			}catch(Exception myEx){
				
				UnityEngine.Debug.Log("Caught exception: " + myEx.Message);
				UIManager.instance.popupAlert(S._("Error communicating with server!")
				                              + "\n\nCould not parse JSON.  "
				                              + S._("Please double check you do not have any firewalls or internet safety filters enabled.")
				                              + "\n\nThis is the text returned from the server:\n" + request.text
				                              );
				
				
			}
		}
		
		
		
		
	}
}
