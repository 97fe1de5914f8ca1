using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

//Used to sync mods from the server when additional mods exist on the server but missing locally
class ModSync : MonoBehaviour {
	/// <summary>
	/// Downloads run one at a time: Update pops one ID only while currentlyDownloadingMod is false,
	/// and each path of the download clears it.
	/// </summary>
	bool hasAttemptedLoadingSubscribedResources = false;
	bool readyForModSync = false;
	Stack<int> modStack = null;
	bool currentlyDownloadingMod = false;
	bool reloadRequired = false;

	static ModSync instance;

	/// <summary>
	/// Android uses the temporary cache path, because streamingAssetsPath is not a writable folder
	/// there.
	/// </summary>
	public static String resourceModsFolder {
		get {
			if (Application.platform == RuntimePlatform.Android) {
				return Application.temporaryCachePath + Path.DirectorySeparatorChar + "ResourceMods";
			} else {
				return Application.streamingAssetsPath + Path.DirectorySeparatorChar + "ResourceMods";
			}
		}
	}

	// Use this for initialization
	public void Start () {
		instance = this;
	}

	public void setReadyForModSync(){
		readyForModSync = true;
	}

	// Update is called once per frame
	void Update () {
		// The subscription fetch starts at most once per instance, on the first frame after
		// setReadyForModSync.
		if (readyForModSync && !hasAttemptedLoadingSubscribedResources) {
			hasAttemptedLoadingSubscribedResources = true;
			StartCoroutine (FetchSubscribedResourcesCoroutine ());

			//Also require download other mods from steam.
			SteamSync.getInstance().setReadyForSteamSync();
		}

		if (modStack != null && modStack.Count > 0) {
			if (!currentlyDownloadingMod) {
				int modID = modStack.Pop ();
				currentlyDownloadingMod = true;
				SyncMod (modID);
			}
		}

		//If our modStack is empty, reloadRequired flag has been set, and we haven't already started loading mods, save and reload all mods
		if (modStack != null && modStack.Count == 0 && !currentlyDownloadingMod && reloadRequired) {
			reloadRequired = false;
			SaveLoad sl = FindObjectOfType<SaveLoad> ();
			sl.ManualSaveGame ();
			// Passing true must be kept here.
			Resource.LoadLocalMods (true); /*CALL WITH TRUE*/
			sl.LoadGameLocal ();
		}
	}

	//Connects to server and downloads copies of all subscribed Steam items for the user
	IEnumerator FetchSubscribedResourcesCoroutine(){
		WWWForm form = new WWWForm();
		form.AddField("action", "getSubList");
		form.AddField("locale", S.GetLocale() + ".utf8");
		form.AddField("userID", GameManager.getInstance().userID);
		form.AddField("token", GameManager.getInstance().authToken);
		form.AddField("shardID", GameManager.getInstance().shardID);
		WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
		yield return request;

		if(!string.IsNullOrEmpty(request.error)) {
			UIManager.instance.popupAlert (S._("Error communicating with server!") + "\n\n" + S._ ("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
			GameManager.getInstance ().goOffline ();
		}
		else {
			try{
				JSONNode resultJson = JSON.Parse(request.text);
				if (resultJson["success"].AsBool) {
					//Note all currently subscribed blueprints, so we can remove any we don't need after we grab the list
					modStack = new Stack<int>();
					foreach (JSONNode itemJSON in resultJson["blueprints"].AsArray) {
						modStack.Push(itemJSON.AsInt);
					}

					//Check each of our .resmod files to see if they need to be deleted rather than synced
					DirectoryInfo dir = new DirectoryInfo(ModSync.resourceModsFolder);
					foreach (FileInfo f in dir.GetFiles()) {
						if (!f.Extension.ToUpper().Equals(".RESMOD")) {// if not the type of extension we're looking for go to the next file
							continue;
						}

						// The file name up to the first dot must be an integer mod ID. Any other
						// .resmod name throws here and stops the rest of the cleanup loop.
						int modID = Int32.Parse(f.Name.Substring(0, f.Name.IndexOf('.')));
						// A local mod no longer in the subscription list is deleted. Files with
						// other extensions are never touched.
						if (!modStack.Contains(modID)) {
							Debug.Log("File is not set to be synced on server, deleting: " + f.FullName);
							f.Delete ();
						}
					}
				}
			} catch (Exception e) { // if something represent error in JSONObject
				Debug.LogWarning("Couldn't sync blueprints: " + e);
			}
		}
	}

	void SyncMod(int modID){
		// When offline the ID is dropped and the next one is popped, so the reload still fires.
		if (GameManager.getInstance().getOffline ()) { currentlyDownloadingMod = false; return; }

		//Bypass sync if we already have a local copy of a given subscribed mod
		FileInfo fi = new FileInfo(ModSync.resourceModsFolder + Path.DirectorySeparatorChar + modID + ".resmod");
		if (fi.Exists) {
			currentlyDownloadingMod = false;
			return;
		}

		StartCoroutine (DownloadBlueprintFromServerCoroutine (modID));
	}

	IEnumerator DownloadBlueprintFromServerCoroutine(int blueprintID){
		WWWForm form = new WWWForm();
		form.AddField("action", "blueprintDownload");
		form.AddField("locale", S.GetLocale() + ".utf8");
		form.AddField("userID", GameManager.getInstance().userID);
		form.AddField("token", GameManager.getInstance().authToken);
		form.AddField("shardID", GameManager.getInstance().shardID);
		form.AddField("blueprintID", blueprintID);
		WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
		yield return request;

		if(!string.IsNullOrEmpty(request.error)) {
			UIManager.instance.popupAlert (S._("Error communicating with server!") + "\n\n" + S._ ("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
			GameManager.getInstance ().goOffline ();
		}
		else {
			try{
				JSONNode resultJson = JSON.Parse(request.text);
				// A response is written only if it has no false success flag and carries both id
				// and image. Anything else is dropped without any alert.
				if (resultJson["success"] != null && resultJson["success"].AsBool == false) {
					//Failed for some reason, don't write anything
				} else if (resultJson["id"] != null && resultJson["image"] != null) {
					string modPath = ModSync.resourceModsFolder + Path.DirectorySeparatorChar + blueprintID + ".resmod";
					if (Application.platform == RuntimePlatform.Android) {
						//Watch out for Android, which does not support directories that don't already exist on the system
						Directory.CreateDirectory (ModSync.resourceModsFolder);
					}
					// The raw response text is stored as the .resmod file.
					System.IO.File.WriteAllText(modPath, request.text);

					//Reload resources
					reloadRequired = true;
				}
			} catch (Exception e) { // if something represent error in JSONObject
				Debug.LogWarning("Couldn't sync blueprints: " + e.Message);
			}
		}

		currentlyDownloadingMod = false;
	}

	public static ModSync getInstance(){
		return instance;
	}
}
