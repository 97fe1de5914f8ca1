/*
 * Pushes physics-driven resources along a belt and keeps belt animations in phase. Start begins
 * the animation at another conveyor's current point. It then starts an endless loop that, every
 * tenth of a second, adds a force of 10 along the belt's local up axis to each Resource whose
 * collider overlaps the belt's bounds.
 */
using UnityEngine;
using System.Collections;

public class Conveyor : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
        Animator animator = GetComponent<Animator>();

        animator.Play("conveyorAnimation", 0, GetOtherConveyorTime(this));

        StartCoroutine(Convey());
	}
	
	// Update is called once per frame
	void Update () {
    }

    IEnumerator Convey() {
        // Forever
        while (true) {
            Vector3 outputDirection = this.transform.up * 10.0f;

            // Find all objects within the conveyor belt's bounding box, move them.
            Vector2 bottomLeftPoint = new Vector2(this.GetComponent<Collider2D>().bounds.min.x, this.GetComponent<Collider2D>().bounds.min.y);
            Vector2 topRightPoint = new Vector2(this.GetComponent<Collider2D>().bounds.max.x, this.GetComponent<Collider2D>().bounds.max.y);

            foreach (Collider2D collision in Physics2D.OverlapAreaAll (bottomLeftPoint, topRightPoint)) {
                Resource resource = collision.GetComponentInParent<Resource>();

                // A resource with several colliders inside the area is pushed once per collider.
                if (resource) {
                    Rigidbody2D productBody = resource.GetComponent<Rigidbody2D>();

                    productBody.AddForce((Vector2)outputDirection);
                }
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    private Vector2 getPosition2D() {
        return new Vector2(transform.position.x, transform.position.y);
    }

    public static void SyncAllConveyors() {
        Conveyor[] conveyors = GameObject.FindObjectsOfType<Conveyor>();

        foreach (Conveyor conveyor in conveyors) {
            Animator conveyorAnimator = conveyor.GetComponent<Animator>();

            conveyorAnimator.Play("conveyorAnimation", 0, 0.0f);
        }
    }

    /// <summary>
    /// Returns the normalized animation time of the first conveyor found that is not the given one,
    /// or 0 when there is no other, such as for the first belt placed.
    /// </summary>
    public static float GetOtherConveyorTime(Conveyor avoidConveyor) {
        Conveyor[] conveyors = GameObject.FindObjectsOfType<Conveyor>();

        foreach (Conveyor conveyor in conveyors) {
            if (conveyor != avoidConveyor) {
                Animator conveyorAnimator = conveyor.GetComponent<Animator>();
                return conveyorAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            }
        }

        return 0.0f;
    }
}
