/*
 * Plays a click sound through the UI canvas's AudioSource each time the attached button is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class PlayButtonClickSFX : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Expects a Button on this same object, and the listener is added once when Start runs.
		Button btn = gameObject.GetComponent<Button>();
		btn.onClick.AddListener(() => {
			OnClick();
		});
	}
	
	// Update is called once per frame
	void Update () {

	}

    void OnClick(){
		GameObject c = GameObject.Find("UI Canvas");
		// Nothing plays if the canvas or its AudioSource is missing.
		if (c) {
			AudioSource aus = c.GetComponent<AudioSource>();
			if(aus){
				aus.PlayOneShot(UnityEngine.Resources.Load<AudioClip>("SFX/UIButtonClick"));
			}
		}
    }
}
