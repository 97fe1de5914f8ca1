using UnityEngine;

public class NoRotate : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Resets the world rotation every frame, so the object stays upright even when its parent
		// rotates.
		transform.rotation = Quaternion.identity;
	}
}
