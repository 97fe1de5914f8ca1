/*
 * Runs a two-input crafting machine as an endless coroutine started in Start. Every 0.25 s it
 * takes the first Resource touching input circle 1, pairs it with a different Resource touching
 * input circle 2 and asks CraftLookup for the result of the two types. A valid pair is destroyed
 * and one product is launched from the output circle. An invalid pair is destroyed and both types
 * are re-spawned one after the other at the error circle. Only one pair is handled per cycle, and
 * all positions and forces follow the machine's rotation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class MachineTwoInput : MonoBehaviour
{
    private GameObject resourcePrefab;
    private Vector2 outputDirection;
    private Vector2 outputErrorDirection;
    public CircleCollider2D inputCollider1;
    public CircleCollider2D inputCollider2;
    public CircleCollider2D outputCollider;
    public CircleCollider2D errorOutCollider;
    Animator bottomAnimator;
    Animator topAnimator;
    private AudioClip invalidComboSFX;

    void Start()
    {
        
        resourcePrefab = (GameObject)Resources.Load("resource");
        if (!resourcePrefab)
        {
            Debug.LogError("Couldn't load resource prefab!");
        }

        invalidComboSFX = Resources.Load<AudioClip>("SFX/InvalidResource");

        // Local launch forces: products go along local +x and rejects along local +y, both rotated
        // by the machine's rotation when applied.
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
            Collider2D[] nearbyColliders1 = Physics2D.OverlapCircleAll(getInputFeeder1Position2D(), inputCollider1.radius);
            for (int i = 0; i < nearbyColliders1.Length; i++)
            {
                bool breaking = false;
                Collider2D col = nearbyColliders1[i];
                // A collider in input 1 without a Resource parent is skipped. If a Resource has no
                // partner in input 2, the loop moves on to the next collider in input 1.
                Resource resource1 = col.GetComponentInParent<Resource>();
                if (resource1)
                {
                    // Input 2 is queried only once a candidate for input 1 exists, so an item
                    // sitting alone in either feeder waits untouched.
                    Collider2D[] nearbyColliders2 = Physics2D.OverlapCircleAll(getInputFeeder2Position2D(), inputCollider2.radius);
                    foreach (Collider2D col2 in nearbyColliders2)
                    {
                        Resource resource2 = col2.GetComponentInParent<Resource>();
                        // Keeps an item that overlaps both input circles from being paired with
                        // itself.
                        if (resource2 && resource1 != resource2)
                        {
                            // Manufacture!
                            Resource.ResourceType craftResult = CraftLookup.getInstance().getCraftingResult(resource1.type, resource2.type);
                            if (craftResult == Resource.ResourceType.NotAResource)
                            {
                                // Bad craft
                                Resource.ResourceType inputType1 = resource1.type;
                                Resource.ResourceType inputType2 = resource2.type;
                                // The types were copied above because the objects are gone after
                                // the next yield.
                                Destroy(resource1.gameObject);
                                Destroy(resource2.gameObject);
                                // Consume the inputs!
                                yield return new WaitForSeconds(0.2f);
                                playAnimationTrigger("combineError");
                                GetComponent<AudioSource>().PlayOneShot(invalidComboSFX);
                                GameObject productObject = (GameObject)Instantiate(resourcePrefab, getColliderCenterAbsolutePosition(errorOutCollider), Quaternion.identity);
                                Resource product = productObject.GetComponent<Resource>();
                                product.setResourceType(inputType1, false);
                                Rigidbody2D productBody = product.GetComponent<Rigidbody2D>();
                                productBody.AddForce(transform.rotation * outputErrorDirection);
                                // The two rejects leave 0.55 s apart, both from the error circle,
                                // the second after the first has received its push.
                                yield return new WaitForSeconds(0.55f);

                                GameObject productObject2 = (GameObject)Instantiate(resourcePrefab, getColliderCenterAbsolutePosition(errorOutCollider), Quaternion.identity);
                                Resource product2 = productObject2.GetComponent<Resource>();
                                product2.setResourceType(inputType2, false);
                                Rigidbody2D productBody2 = product2.GetComponent<Rigidbody2D>();
                                productBody2.AddForce(transform.rotation * outputErrorDirection);
                            }
                            else
                            { // We have a result
                              // Consume the inputs!
                                Destroy(resource1.gameObject);
                                Destroy(resource2.gameObject);
                                // Produce
                                playAnimationTrigger("combineOK");
                                // The product appears 0.75 s after the inputs are destroyed, while
                                // combineOK plays.
                                yield return new WaitForSeconds(0.75f);
                                GameObject productObject = (GameObject)Instantiate(resourcePrefab, getOutputBinPosition2D(), Quaternion.identity);
                                Resource product = productObject.GetComponent<Resource>();
                                product.setResourceType(craftResult);

                                Rigidbody2D productBody = productObject.GetComponent<Rigidbody2D>();
                                productBody.AddForce(transform.rotation * outputDirection);
                            }
                            // Break out of the loop if we find any resources - no need to process both at the same time.
                            breaking = true;
                            break;
                        }
                    }
                    // The flag carries the inner break out to the outer for loop, so the coroutine
                    // goes straight to its 0.25 s wait.
                    if (breaking)
                    {
                        break;
                    }
                    
                }
                
            }
            // Cycle length: a valid pair takes 0.75 + 0.25 = 1.0 s, an invalid pair 0.2 + 0.55 +
            // 0.25 = 1.0 s, and an idle check 0.25 s.
            yield return new WaitForSeconds(0.25f);
        }

    }

    private Vector2 getInputFeeder1Position2D()
    {
        return getColliderCenterAbsolutePosition(inputCollider1);

    }

    private Vector2 getInputFeeder2Position2D()
    {
        return getColliderCenterAbsolutePosition(inputCollider2);

    }

    private Vector2 getOutputBinPosition2D()
    {
        return getColliderCenterAbsolutePosition(outputCollider);

    }

    /// <summary>
    /// Turns a collider's local offset into a world point by rotating it by the machine's rotation
    /// and adding the machine's position, ignoring scale. Offset (0, 1) at 90° about z with
    /// position (5, 5) gives (4, 5).
    /// </summary>
    private Vector2 getColliderCenterAbsolutePosition(CircleCollider2D circleCollider2D)
    {
        Vector2 offset = transform.rotation * circleCollider2D.offset;
        Vector2 absPosition = offset + (Vector2)transform.position;

        return absPosition;
    }

    /// <summary>
    /// Gets the Animator on this GameObject on the first call and caches it in bottomAnimator.
    /// </summary>
    private void playAnimationTrigger(string trigger)
    {
        // We're using the top animator
        if (bottomAnimator == null)
        {
            bottomAnimator = GetComponent<Animator>();
        }
        bottomAnimator.SetTrigger(trigger);
    }
}
