using UnityEngine;

/// <summary>
/// Lets an object be active in the editor and hide itself once its Start has run.
/// </summary>
public class CloseOnStart : MonoBehaviour {
	
	void Start () {
		gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
