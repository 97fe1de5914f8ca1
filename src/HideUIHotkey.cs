using UnityEngine;

public class HideUIHotkey : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // F10 toggles this canvas, but not while a modal page is up, so that page stays visible.
        if (!UIManager.instance.IsModalPageShown() && Input.GetKeyDown(KeyCode.F10) )
        {
            var c = GetComponent<Canvas>();
            c.enabled = !c.enabled;
        }
	}
}
