/*
 * Drives startup and account handling. The first Update reseeds the ObscuredInt crypto key and
 * fetches the client config; requestServerConfigAction picks a web API server or falls back to
 * offline mode, then sets canBeginGame. The next Update after that plays music, loads assets and
 * calls SetupGame. SetupGame either enters the game with credentials saved in PlayerPrefs or shows
 * the registration panel. RegisterAction and LoginAction post forms to webAPI: a successful
 * registration chains into login, a successful login saves credentials, and any network or parse
 * failure starts the game from local data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SimpleJSON;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameManager : MonoBehaviour
{
//This file is the indication of the flow of the game, e.g., which function is called
//after each other, especially on launch.
//The Start function is an indication of the start of the game
	private const string fallbackWebApiURL = "https://game-server.example/";
	public string clientConfigURL = "https://config-host.example/clientConfig.txt";
	public GameObject saveLoad;
	public ObscuredULong cash = 1000;
	public string authToken = string.Empty;
	public int userID;
	public int shardID;
	public string username = string.Empty;
	/// <summary>
	/// Base server address, to which api.php and buySelect.php are appended; unset until the config
	/// request finishes, then the fallback, a configured server, or empty when the configured one
	/// is rejected.
	/// </summary>
	public string webAPI { get; private set; }
	public BuySystem buySystem { get; private set; }
	/// <summary>
	/// When true, SetupGame enters the game even without saved credentials; goOffline and
	/// attemptGoOnline are its only setters here and also toggle the watermark.
	/// </summary>
	private bool preferOfflineMode;
	/// <summary>
	/// Set at the end of the config request; Update waits for it before starting the game.
	/// </summary>
	private bool canBeginGame;
	/// <summary>
	/// hasSkippedFirstFrame limits the first Update to starting the config request; hasBegunGame
	/// keeps game setup from running more than once.
	/// </summary>
	private bool hasSkippedFirstFrame;
	private bool hasBegunGame;
	private static GameManager instance;
	public GameObject offlineWatermark;

	public bool HasPurchasedTurbo ()
	{
		return PleaseImLiterallyStarving.instance.hasPurchasedTurbo;
	}

	/// <summary>
	/// Whenever Unity constructs this component, instance is pointed at it, so getInstance returns
	/// the last one constructed.
	/// </summary>
	private GameManager ()
	{
		instance = this;
	}

	public static GameManager getInstance ()
	{
		return instance;
	}

	// Use this for initialization
	void Start ()
	{
		buySystem = new BuyStripe ();
		AudioListener.volume = 1.0f;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!hasSkippedFirstFrame) {
			// Random.value lies in [0, 1], so the new key ranges from 0 up to int.MaxValue.
			ObscuredInt.SetNewCryptoKey ((int)(Random.value * int.MaxValue));
			hasSkippedFirstFrame = true;
			requestServerConfig ();
			return;
		}

		// Runs once, on the first frame after the config request has finished.
		if (canBeginGame && !hasBegunGame) {
			AudioSource music = GameObject.Find ("Music").GetComponent<AudioSource> ();
			music.Play ();
			Resource.LoadAssets ();
			hasBegunGame = true;
			SetupGame ();
		}
	}

	private void SetupGame ()
	{
		// The offline preference alone skips registration; otherwise all four keys must exist.
		// Missing keys read back as an empty string or 0.
		if (preferOfflineMode || (PlayerPrefs.HasKey ("username") &&
		    PlayerPrefs.HasKey ("authToken") &&
		    PlayerPrefs.HasKey ("userID") &&
		    PlayerPrefs.HasKey ("shardID"))) {

			username = PlayerPrefs.GetString ("username");
			authToken = PlayerPrefs.GetString ("authToken");
			userID = PlayerPrefs.GetInt ("userID");
			shardID = PlayerPrefs.GetInt ("shardID");
			UIManager.instance.ToggleGameUI (true);
			saveLoad.GetComponent<SaveLoad> ().GameDataInit ();

		} else {
			UIManager.instance.ToggleGameUI (false);
			UIManager.instance.registerPanel.SetActive (true);
			UIManager.instance.languagePanel.SetVisible (true);
			AudioListener.volume = 0.5f;
		}
	}

	public void RequestRegister ()
	{
		StartCoroutine (RegisterAction ());
	}

	private IEnumerator RegisterAction ()
	{
		RegisterUI registerUI = UIManager.instance.registerPanel.GetComponent<RegisterUI> ();
		string playerName = registerUI.usernameText.text;
		string passwordRaw = registerUI.passwordText.text;
		string email = registerUI.emailText.text;

		int newsletter = 0;
		if (registerUI.newsletterToggle.isOn) {
			newsletter = 1;
		}

		int legal = 0;
		if (registerUI.legalToggle.isOn) {
			legal = 1;
		}

		UIManager.instance.registerPanel.SetActive (false);
		UIManager.instance.languagePanel.SetVisible (false);
		UIManager.instance.ToggleWaitPanel (true);

		WWWForm form = new WWWForm ();
		form.AddField ("action", "register");
		form.AddField ("locale", S.GetLocale () + ".utf8");
		form.AddField ("username", playerName);
		form.AddField ("passwordRaw", passwordRaw);
		// An empty email is left out of the form rather than sent blank.
		if (email != string.Empty) {
			form.AddField ("email", email);
		}
		form.AddField ("newsletter", newsletter);
		form.AddField ("legal", legal);

		WWW request = new WWW (GetWebApiUrl (), form);
		yield return request;
		UIManager.instance.ToggleWaitPanel (false);

		// If something seriously wrong, such as DNS fail, proceed in offline mode.
		bool netErrorGiveup = false;

		if (!string.IsNullOrEmpty (request.error)) {
			UIManager.instance.popupAlert (S._ ("Error communicating with server!") +
			"\n\n" + S._ ("Please double check you do not have any firewalls or internet safety filters enabled.") +
			"\n\nError:  " + request.error);
			netErrorGiveup = true;

		} else {
			try {
				JSONNode resultJson = JSON.Parse (request.text);

				if (resultJson ["success"].AsBool) {
					// The same name and password are reused, so a successful registration also
					// signs the player in.
					StartCoroutine (LoginAction (playerName, passwordRaw));
				} else {
					UIManager.instance.registerPanel.SetActive (true);
					UIManager.instance.languagePanel.SetVisible (true);
					UIManager.instance.popupAlert (resultJson ["error"]);
				}
				// Any response that parses clears offline mode, whether or not registration
				// succeeded.
				getInstance ().attemptGoOnline ();
			} catch (System.Exception e) {
				Debug.Log ("Caught exception: " + e.Message);
				UIManager.instance.popupAlert (S._ ("Error communicating with server!") +
				"\n\nCould not parse JSON.  " + S._ ("Please double check you do not have any firewalls or internet safety filters enabled.") +
				"\n\nThis is the text returned from the server:\n" + request.text);
				netErrorGiveup = true;
			}
		}

		// Disable network functions.
		if (netErrorGiveup) {
			// Reached only after a transport or parse failure: the game starts from local data
			// with no credentials loaded.
			UIManager.instance.ToggleGameUI (true);
			saveLoad.GetComponent<SaveLoad> ().GameDataInit ();
		}
	}

	public void RequestLogin ()
	{
		InputField usernameText = UIManager.instance.loginPanel.transform.Find ("username").GetComponent<InputField> ();
		InputField passwordText = UIManager.instance.loginPanel.transform.Find ("password").GetComponent<InputField> ();
		StartCoroutine (LoginAction (usernameText.text, passwordText.text));
	}

	private IEnumerator LoginAction (string playerName, string passwordRaw)
	{
		UIManager.instance.registerPanel.SetActive (false);
		UIManager.instance.languagePanel.SetVisible (false);
		UIManager.instance.loginPanel.SetActive (false);
		UIManager.instance.ToggleWaitPanel (true);

		WWWForm form = new WWWForm ();
		form.AddField ("action", "login");
		form.AddField ("locale", S.GetLocale () + ".utf8");
		form.AddField ("username", playerName);
		form.AddField ("passwordRaw", passwordRaw);

		WWW request = new WWW (GetWebApiUrl (), form);
		yield return request;
		UIManager.instance.ToggleWaitPanel (false);

		// If something seriously wrong, such as DNS fail, proceed in offline mode.
		bool netErrorGiveup = false;

		if (!string.IsNullOrEmpty (request.error)) {
			UIManager.instance.popupAlert (S._ ("Error communicating with server!") +
			"\n\n" + S._ ("Please double check you do not have any firewalls or internet safety filters enabled.") +
			"\n\nError:  " + request.error);
			netErrorGiveup = true;
		} else {
			try {
				JSONNode resultJson = JSON.Parse (request.text);

				if (resultJson ["success"].AsBool) {
					// Credentials are kept in fields and PlayerPrefs, so SetupGame can skip the
					// login screen on the next launch.
					username = playerName;
					userID = resultJson ["userID"].AsInt;
					shardID = resultJson ["shardID"].AsInt;
					authToken = resultJson ["token"];

					PlayerPrefs.SetString ("username", username);
					PlayerPrefs.SetInt ("userID", userID);
					PlayerPrefs.SetInt ("shardID", shardID);
					PlayerPrefs.SetString ("authToken", authToken);

					UIManager.instance.ToggleGameUI (true);
					saveLoad.GetComponent<SaveLoad> ().GameDataInit ();
				} else {
					UIManager.instance.loginPanel.SetActive (true);
					UIManager.instance.popupAlert (resultJson ["error"]);
				}
				getInstance ().attemptGoOnline ();
			} catch (System.Exception e) {
				Debug.Log ("Caught exception: " + e.Message);
				UIManager.instance.popupAlert (S._ ("Error communicating with server!") +
				"\n\nCould not parse JSON.  " + S._ ("Please double check you do not have any firewalls or internet safety filters enabled.") +
				"\n\nThis is the text returned from the server:\n" + request.text);
				netErrorGiveup = true;
			}
		}

		// Disable network functions.
		if (netErrorGiveup) {
			UIManager.instance.ToggleGameUI (true);
			saveLoad.GetComponent<SaveLoad> ().GameDataInit ();
		}

	}

	public string GetWebApiUrl ()
	{
		// The file name is appended directly, so webAPI must end with a separator, as the fallback
		// does.
		return webAPI + "api.php";
	}

	public void GoToBuyPage ()
	{
		// Opens the browser at the purchase page with the user id and token as query parameters.
		Application.OpenURL (webAPI + "buySelect.php" + "?userID=" + userID + "&authToken=" + authToken);
	}

	public bool getOffline ()
	{
		return preferOfflineMode;
	}

	public void goOffline ()
	{
		preferOfflineMode = true;
		offlineWatermark.SetActive (true);
	}

	public void attemptGoOnline ()
	{
		preferOfflineMode = false;
		offlineWatermark.SetActive (false);
	}

	public void requestServerConfig ()
	{
		StartCoroutine (requestServerConfigAction ());
	}

	private IEnumerator requestServerConfigAction ()
	{
		WWW request = new WWW (clientConfigURL);
		yield return request;
		// Set first so the fallback stays in effect after a failed request or a parse error.
		webAPI = fallbackWebApiURL;

		if (!string.IsNullOrEmpty (request.error)) {
			UIManager.instance.popupAlert (S._ ("Error communicating with server!") +
			"\n\n" + S._ ("Please double check you do not have any firewalls or internet safety filters enabled.") +
			"\n\nError:  " + request.error);
			goOffline ();
		} else {
			try {
				JSONNode resultJson = JSON.Parse (request.text);

				BuildNumber buildNumber = FindObjectOfType<BuildNumber> ();
				// minVersion is looked up by platform name, e.g. Android; if it exceeds the build
				// count, yield break skips setting canBeginGame, so the game never begins.
				if (buildNumber && resultJson ["minVersion"] [Application.platform.ToString ()] != null && resultJson ["minVersion"] [Application.platform.ToString ()].AsInt > buildNumber.buildcount) {
					UIManager.instance.popupAlert ("Your game client is out of date.  Please exit & update it to prevent errors.\n\nPress ALT+F4 to exit now.");
					yield break;
				} else {
					JSONArray servers = resultJson ["servers"].AsArray;
					// The int overload excludes the upper bound, so with three servers the index
					// is 0, 1 or 2.
					int serverIndex = Random.Range (0, servers.Count);
					webAPI = servers [serverIndex];
					if (!webAPI.ToUpper ().StartsWith ("HTTPS://") && !webAPI.ToUpper ().StartsWith ("HTTP://127.0.0.1")) {
						UIManager.instance.popupAlert ("Upstream server configuration error.");
						webAPI = string.Empty;
						goOffline ();
					} else {
						attemptGoOnline ();
						Debug.Log ("Server is " + webAPI);
					}
				}
			} catch (System.Exception e) {
				Debug.Log ("Caught exception: " + e.Message);
				UIManager.instance.popupAlert (S._ ("Error communicating with server!") +
				"\n\nCould not parse JSON.  " + S._ ("Please double check you do not have any firewalls or internet safety filters enabled.") +
				"\n\nThis is the text returned from the server:\n" + request.text);
				goOffline ();
			}
		}



		// Reached after success, a network error or a parse error, letting Update start the game
		// in each of these cases.
		canBeginGame = true;
	}
}
