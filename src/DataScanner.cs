    using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every 0.75 seconds converts at most one nearby resource into a data entity carrying the same
/// type.
/// </summary>
public class DataScanner : MonoBehaviour {
	
	private const float MAX_INPUT_DISTANCE = 0.15f;
	
	private GameObject dataPrefab;
	
	// Resource vs. Data - different entities
	
	private Vector2 outputDirection;
	
	// Use this for initialization
	void Start () {
		dataPrefab = Resources.Load<GameObject> ("Entities/data");
		outputDirection = new Vector2(0.0f, -100.0f);
		StartCoroutine (Scanner ());
	}
	
	// Update is called once per frame
	void Update () { }
	
	IEnumerator Scanner() {
		while (true) {
			// Picks up any collider within 0.15 units of the scanner's centre, so only objects
			// touching the scanner are scanned.
			Collider2D[] resources = Physics2D.OverlapCircleAll (getPosition2D(), MAX_INPUT_DISTANCE);
			
			foreach(Collider2D res in resources) {
				Resource resource = res.GetComponentInParent<Resource>();
				if(resource) {
					// Generate data and destroy resource
					Vector3 spawnPosition = transform.position;
					GameObject dataObject = (GameObject)Object.Instantiate(dataPrefab, spawnPosition, Quaternion.identity);
					
					DataEntity dataEntity = dataObject.GetComponent<DataEntity>();
					dataEntity.type = resource.type;
					
					// Apply shooting force on spawned product in direction of fletchy
					Rigidbody2D productBody = dataObject.GetComponent<Rigidbody2D>();
					// Rotating the fixed (0, -100) vector by the scanner's rotation makes the data
					// leave from the same local side whatever way the scanner faces.
					productBody.AddForce(transform.rotation * outputDirection);

					// Destroy scanned resource
					Destroy(resource.gameObject);

					// Stops after the first resource so each tick consumes exactly one item, even
					// when several overlap.
					break;
				}
			}
			// The loop never ends; it stops only when the scanner is disabled or destroyed.
			yield return new WaitForSeconds(0.75f);
		}
	}
	
	#region Helper Functions
	
	// Convert the x, y, and z fields from a Vector3 to a Vector2
	private Vector2 getPosition2D() {
		Vector3 pos3 = transform.position;
		return new Vector2(pos3.x, transform.position.y);
	}
	
	#endregion
	
}
