/*
 * Every 1.25 seconds, takes one unit from the first stocked box container within 0.3 units and
 * launches it as a new resource object along the unloader's up axis. When a nearby box is empty,
 * or no box is in range at all, it plans a world tip and records the real time. IsTipValid treats
 * that tip as relevant for 1.5 seconds after the last recording, and the same check keeps the tip
 * from being planned again on every pass. The resource prefab is loaded once and shared by all
 * unloaders.
 */
using System.Collections;
using UnityEngine;
using NGettext;

public class BoxUnloader : MonoBehaviour, WorldTipRequestor {

	private const float MAX_BOX_DISTANCE = 0.3f;
	private const float TIME_TO_CONSIDER_PROBLEM_STILL_RELEVANT = 1.5f;

	private static GameObject resourcePrefab;

	private Vector2 outputDirection;
	private float lastBoxEmptyRealTime;
	private float lastMissingBoxRealTime;

	// Use this for initialization
	void Start () {
		if(resourcePrefab == null){
			resourcePrefab = (GameObject) Resources.Load("resource");
		}
		Animator animator = GetComponent<Animator>();
		// The third argument of Animator.Play is a normalized start time, which here comes from
		// Conveyor.
		animator.Play("boxunloaderAnimation", 0, Conveyor.GetOtherConveyorTime(null));
		StartCoroutine(Unloader());
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	private IEnumerator Unloader(){
		while(true){
			// This is recomputed each pass, so a rotated unloader pushes along its current up axis
			// with a force of 50.
			outputDirection = transform.up * 50f;

			foreach(Collider2D col in Physics2D.OverlapCircleAll(getPosition2D(), MAX_BOX_DISTANCE)){
				BoxContainer container = col.GetComponentInParent<BoxContainer>();
				if(container){
					if(container.resourceQuantity > 0){
						container.resourceQuantity--;
						GameObject productObject = (GameObject)Instantiate(resourcePrefab, transform.position, Quaternion.identity);
						Resource product = productObject.GetComponent<Resource>();
						product.setResourceType(container.resourceType, true);
						Rigidbody2D productBody = productObject.GetComponent<Rigidbody2D>();
						productBody.AddForce(outputDirection);
						// The loop stops here, so at most one unit leaves per pass even when
						// several stocked boxes overlap.
						break;
					} else {
						if(WorldTipManager.ShouldShowBoxTips()){
							if(!IsTipValid(WorldTipManager.TipType.UNLOADER_BOX_EMPTY)){
								WorldTipManager.PlanTip(gameObject, WorldTipManager.TipType.UNLOADER_BOX_EMPTY, this);
							}
							// The 1.25 second pass is shorter than the 1.5 second window, so a box
							// that stays empty keeps this tip valid.
							lastBoxEmptyRealTime = Time.realtimeSinceStartup;
						}
					}
				}
			}

			checkAnyNearbyBoxes();
			yield return new WaitForSeconds(1.25f);
		}
	}
	
	/// <summary>
	/// Returns the first container of the given type in the overlap results, or null when none is
	/// in range.
	/// </summary>
	private BoxContainer getNearestBox(Resource.ResourceType resourceType){
		foreach(Collider2D col in Physics2D.OverlapCircleAll(getPosition2D(), MAX_BOX_DISTANCE)){
			BoxContainer container = col.GetComponentInParent<BoxContainer>();
			if(container && container.resourceType == resourceType){
				return container;
			}
		}
		return null;
	}

	private Vector2 getPosition2D(){
		Vector3 position = transform.position;
		return new Vector2(position.x, transform.position.y);
	}

	private void checkAnyNearbyBoxes(){
		if(hasNearbyBoxOfAnyType()){
			return;
		}

		if(!IsTipValid(WorldTipManager.TipType.UNLOADER_REQUEST_FILLED_BOX)){
			WorldTipManager.PlanTip(gameObject, WorldTipManager.TipType.UNLOADER_REQUEST_FILLED_BOX, this);
		}
		lastMissingBoxRealTime = Time.realtimeSinceStartup;
	}

	private bool hasNearbyBoxOfAnyType(){
		foreach(Collider2D col in Physics2D.OverlapCircleAll(getPosition2D(), MAX_BOX_DISTANCE)){
			BoxContainer container = col.GetComponentInParent<BoxContainer>();
			if(container){
				return true;
			}
		}
		return false;
	}

	public bool IsTipValid(WorldTipManager.TipType tip){
		if(tip == WorldTipManager.TipType.UNLOADER_BOX_EMPTY){
			return lastBoxEmptyRealTime + TIME_TO_CONSIDER_PROBLEM_STILL_RELEVANT > Time.realtimeSinceStartup;
		} else if(tip == WorldTipManager.TipType.UNLOADER_REQUEST_FILLED_BOX){
			return lastMissingBoxRealTime + TIME_TO_CONSIDER_PROBLEM_STILL_RELEVANT > Time.realtimeSinceStartup;
		}
		// Any other tip type is never valid for this requestor.
		return false;
	}
}
