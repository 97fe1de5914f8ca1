using UnityEngine;

public class PleaseImLiterallyStarving : MonoBehaviour {
	static int nationalSpirit = 0;
	public static PleaseImLiterallyStarving instance;

	public bool hasPurchasedTurbo {
		// Derived from the inventory each time it is read: true when an item of type 11 is held.
		get{ return InventoryManager.GetInstance ().hasItemOfType (11); }
	}

	// Use this for initialization
	void Start () {
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {

	}
}
