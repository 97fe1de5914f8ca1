using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Per-object data on a placed scene object; InventoryWindow counts objects whose
/// inventoryInformation is set and ignores the rest.
/// </summary>
public class ItemData : MonoBehaviour {

	public Resource.ResourceType resourceType;		// stores the type of resource value

	public string prefabName = null;				//  stores name of prefab so that it can be instantiated on the other clients.


	/// <summary>
	/// When null the object is left out of placed counts and never removed by
	/// recalculatePlacedItemQuantity.
	/// </summary>
	public InventoryManager.ItemInformation inventoryInformation;


	public ObscuredInt machineValue = 0;		// just a public value for machine, eg the percentage value of a multiplier machine, or % slot machine payouta


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
