using UnityEngine;

/// <summary>
/// Only carries a resource type for other scripts to read; its Start and Update are empty.
/// </summary>
public class DataEntity : MonoBehaviour {

    public Resource.ResourceType type { get; set; }
    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
