/*
 * Plays the push animation when a resource's collider enters this trigger. An alternating pusher
 * flips a flag on every entry and pushes only when the flag turns true, so it acts on the 1st,
 * 3rd, 5th and later odd resources.
 */
using UnityEngine;

public class Pusher : MonoBehaviour {

	private Animator animator;

	public bool isAlternatePusher = false;
	private bool onAlternate = false;

	// Use this for initialization
	void Start () {
		animator = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnTriggerEnter2D (Collider2D other) {
		// Searches parent objects too, so a child collider of a resource still counts, while
		// non-resource colliders are ignored.
		Resource resource = other.GetComponentInParent<Resource>();
		if (resource) {
			if (isAlternatePusher == false) {
				animator.SetTrigger("triggerPush");
			} else {
				onAlternate = !onAlternate;
				if (onAlternate == true) {
					animator.SetTrigger("triggerPush");
				}
			}
		}
	}
}
