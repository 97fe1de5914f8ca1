/*
 * Shows a scrollable text popup, reached through a static instance set in Start, and logs every
 * message it displays.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PopupInfoPanel : MonoBehaviour {
	private Text displayText;
	/// <summary>
	/// Because this is static, the cached ScrollRect is shared by all instances.
	/// </summary>
	public static ScrollRect scrollRect;
	public static PopupInfoPanel instance;

	void Start () {
		instance = this;
	}
	
	void Update () {

	}

	public void Popup(string textToDisplay){
		// Child lookups are cached on first use, and passing true also finds inactive children,
		// since the panel may start hidden.
		if (displayText == null) {
			displayText = gameObject.GetComponentInChildren<Text> (true);
		}
		if (scrollRect == null) {
			scrollRect = gameObject.GetComponentInChildren<ScrollRect> (true);
		}

		gameObject.SetActive (true);
		displayText.text = textToDisplay;
		//Scroll back to top
		scrollRect.verticalNormalizedPosition = 1;
		Debug.Log ("Popup Displayed:\n" + textToDisplay);
	}

	public void ComingSoonPopup(){
		Popup("This feature is not yet implemented, but is planned for the final game!  Follow along at game-news.example for details.");
	}
}
