using UnityEngine;

/// <summary>
/// Turns each data entity that touches its trigger into one resource of the same type, fired out
/// backwards, and destroys the data.
/// </summary>
public class DataPrinter : MonoBehaviour {

	private const float MAX_INPUT_DISTANCE = 0.16f;
	private GameObject resourcePrefab;

	private Vector2 outputDirection;
	
	// Use this for initialization
	void Start () {
		resourcePrefab = Resources.Load<GameObject>("resource");
	}
	
	// Update is called once per frame
	void Update () {}

	void OnTriggerEnter2D(Collider2D other) {
		// Check if entering object is valid resource
		DataEntity data = other.GetComponentInParent<DataEntity>();

		if(data) {
			// Spawn resource from data
			GameObject resourceObject = (GameObject) Object.Instantiate(resourcePrefab, transform.position,
				Quaternion.identity);
			Resource resource = resourceObject.GetComponent<Resource>();
			// The true flag is passed for every printed resource; what it changes lives in
			// Resource.setResourceType.
			resource.setResourceType(data.type, true);

			// Apply shooting force on spawned product in direction of fletchy (DOWN?)
			Rigidbody2D productBody = resourceObject.GetComponent<Rigidbody2D>();
			// Pushes along the printer's negative up axis, so the output side follows the
			// printer's rotation; 50 is the impulse size in force units.
			outputDirection = transform.up * -50.0f;
			productBody.AddForce(outputDirection);

			// Destroy consumed data
			Destroy(data.gameObject);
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
