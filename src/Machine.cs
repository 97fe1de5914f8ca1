/*
 * Runs a single-input crafting machine as an endless coroutine started in Start. Every 0.25 s it
 * looks for a Resource overlapping the input circle, destroys it and asks CraftLookup for the
 * product. A valid result is spawned at the output circle; otherwise an item of the same type is
 * spawned at the error circle. Positions and launch forces are rotated by the machine's transform,
 * so the layout turns with it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Machine : MonoBehaviour
{
    private GameObject resourcePrefab;
    private Vector2 outputDirection;
    private Vector2 outputErrorDirection;
    public CircleCollider2D inputCollider;
    public CircleCollider2D outputCollider;
    public CircleCollider2D errorOutCollider;
    Animator animator;
    private AudioClip invalidInputSFX;


    void Start()
    {

        resourcePrefab = (GameObject)Resources.Load("resource");
        if (!resourcePrefab)
        {
            Debug.LogError("Couldn't load resource prefab!");
        }

        invalidInputSFX = Resources.Load<AudioClip>("SFX/InvalidResource");

        // Launch forces in the machine's local frame: products go along local +x and rejects along
        // local +y. At a 90° rotation about z, (50, 0) becomes (0, 50).
        outputDirection = new Vector2(50, 0);
        outputErrorDirection = new Vector2(0, 50);

        StartCoroutine(Manufacture());
    }

    void Update()
    {
    }


    IEnumerator Manufacture()
    {
        while (true)
        {
            Collider2D[] nearbyColliders = Physics2D.OverlapCircleAll(getInputFeederPosition2D(), inputCollider.radius);
            foreach (Collider2D col in nearbyColliders)
            {
                // GetComponentInParent lets a child collider of a Resource count as that Resource.
                Resource resource = col.GetComponentInParent<Resource>();
                if (resource)
                {
                    // Manufacture!
                    Resource.ResourceType craftResult = CraftLookup.getInstance().getCraftingResult(resource.type);
                    if (craftResult == Resource.ResourceType.NotAResource)
                    {
                        // The type is read before Destroy because the object is gone once the
                        // coroutine resumes after the yield.
                        Resource.ResourceType inputType = resource.type;
                        Destroy(resource.gameObject);
                        // Consume the inputs!
                        playAnimationTrigger("combineError");
                        yield return new WaitForSeconds(0.2f);
                        GetComponent<AudioSource>().PlayOneShot(invalidInputSFX);
                        
                        // The reject is a fresh object of the input's type, so the machine hands
                        // back what it could not use.
                        GameObject rejectObject = (GameObject)Instantiate(resourcePrefab, getColliderCenterAbsolutePosition(errorOutCollider), Quaternion.identity);
                        Resource reject = rejectObject.GetComponent<Resource>();
                        reject.setResourceType(inputType, false); 
                        
                        Rigidbody2D rejectBody = reject.GetComponent<Rigidbody2D>();
                        rejectBody.AddForce(transform.rotation * outputErrorDirection);
                        // A rejected item occupies the machine for 0.2 + 0.55 + 0.25 = 1.0 s
                        // before the next check, and a successful craft takes 0.75 + 0.25 = 1.0 s.
                        yield return new WaitForSeconds(0.55f);
                    }
                    else
                    {
                        Destroy(resource.gameObject);
                        // Produce
                        playAnimationTrigger("combineOK");
                        yield return new WaitForSeconds(0.75f);
                        GameObject productObject = (GameObject)Instantiate(resourcePrefab, getOutputBinPosition2D(), Quaternion.identity);
                        Resource product = productObject.GetComponent<Resource>();
                        product.setResourceType(craftResult);

                        Rigidbody2D productBody = productObject.GetComponent<Rigidbody2D>();
                        productBody.AddForce(transform.rotation * outputDirection);
                    }


                    // Break out of the loop if we find any resources - no need to process both at the same time.
                    break;
                }
            }
            yield return new WaitForSeconds(0.25f);
        }

    }

    
    private Vector2 getInputFeederPosition2D()
    {
        return getColliderCenterAbsolutePosition(inputCollider);

    }

    private Vector2 getOutputBinPosition2D()
    {
        return getColliderCenterAbsolutePosition(outputCollider);

    }

    /// <summary>
    /// Rotates the collider's local offset and adds the machine position, ignoring scale. Example:
    /// offset (1, 0), rotation 90° about z and position (3, 2) give (3, 3).
    /// </summary>
    private Vector2 getColliderCenterAbsolutePosition(CircleCollider2D circleCollider2D)
    {
        Vector2 offset = transform.rotation * circleCollider2D.offset;
        Vector2 absPosition = offset + (Vector2)transform.position;

        return absPosition;
    }


    /// <summary>
    /// Fetches the Animator on first use and caches it for later triggers.
    /// </summary>
    private void playAnimationTrigger(string trigger)
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        animator.SetTrigger(trigger);
    }
}
