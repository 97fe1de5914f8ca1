/*
 * Offers the rating panel. TriggerRate shows it only on Android and only when the stored
 * preference key is absent, and OnAgreeToRate opens the app's store page.
 */
using UnityEngine;

public class RatePanel : MonoBehaviour {

	private const string PREF_KEY = "RatingRequested";

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public static void TriggerRate () {
		// Any stored value under this key blocks the panel, whatever the value is.
		if (PlayerPrefs.HasKey(PREF_KEY)) {
			return;
		} else {
			if (Application.platform != RuntimePlatform.Android) {
				return;
			}
			
			UIManager.instance.ratePanel.SetActive(true);
		}
	}
	
	public void OnAgreeToRate () {
		Application.OpenURL("market://details?id=com.SelleBex.MarchOfIndustry");
	}
}
