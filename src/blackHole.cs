using System.Collections;
using UnityEngine;

public class blackHole:MonoBehaviour
{
    const float SUCK_RADIUS = 1.34f;
    public CircleCollider2D eventHorizon;

	void Start()
	{
        StartCoroutine(Suck());
	}

	void Update()
	{
		
	}

    /// <summary>
    /// Every 0.1 s, pulls resources within SUCK_RADIUS inward and destroys those inside the event
    /// horizon.
    /// </summary>
    IEnumerator Suck()
    {
        while (true)
        {
            var nearbyCols = Physics2D.OverlapCircleAll(transform.position, SUCK_RADIUS);
            foreach (var col in nearbyCols)
            {
                Resource resource = col.GetComponentInParent<Resource>();
                if (resource)
                {
                    // Expects the Rigidbody2D on the same object as Resource, which may be a
                    // parent of the hit collider.
                    Rigidbody2D productBody = resource.GetComponent<Rigidbody2D>();

                    //some vectors and angles to help screw a resource toward the black hole
                    Vector2 pushDirection = (transform.position - resource.transform.position).normalized;
                    float distance = Vector2.Distance(transform.position, resource.transform.position);
                    // Runs from 0 at the edge to 1 at the centre. The pull grows from 3 to 11,
                    // e.g. distance 0.67 gives 0.5 and a pull of 7.
                    float closenessPercent = 1.0f - (distance / SUCK_RADIUS);
                    //the pull force gets stronger as the resource is closer
                    Vector2 suckForce = pushDirection * (3.0f + 8.0f * closenessPercent);

                    float angle = Mathf.Atan2(pushDirection.y, pushDirection.x) * 180 / Mathf.PI;
                    float tangentAngle = angle + 180;
                    // A force perpendicular to the pull makes resources spiral in. It is 5 at the
                    // centre and 10 at the edge.
                    Vector2 centripitalForce = Quaternion.AngleAxis(tangentAngle, Vector3.forward) * Vector2.up;
                    float farnessPercent = distance / SUCK_RADIUS;
                    centripitalForce *= (5.0f + farnessPercent * 5.0f);

                    //if the resource has passed the event horizon, kill it
                    if (distance < eventHorizon.radius)
                    {
                        Destroy(resource.gameObject);
                    }
                    else //add some forces to push it toward the black hole
                    {
                        productBody.AddForce(centripitalForce + suckForce);
                    }
                }
            }

            yield return new WaitForSeconds(0.1f);
        }
    }
}
