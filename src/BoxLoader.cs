using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class checks for any nearby resource components and, if it finds any,
/// will load them into a box that's nearby.
/// </summary>
public class BoxLoader : MonoBehaviour, WorldTipRequestor {

    /// <summary>
    /// Resources are picked up within 0.15, and boxes are searched within the wider 0.3.
    /// </summary>
    private const float MAX_INPUT_DISTANCE = 0.15f;
    public const float MAX_BOX_DISTANCE = 0.3f;
    private const float TIME_TO_CONSIDER_PROBLEM_STILL_RELEVANT = 1;

    //Last time there was a problem (mismatch or missing box) in the loader
    private float lastTypeMistmatchRealTime;
    private float lastMissingBoxRealTime;

    /*What we use the Unity real-time for instead of worry about pausing is
    causing problems in the logic (a pause would expire, for example, the missingBox timer) is
    we below check to see if realtimeSinceStartup - lastMissingBoxRealTime is less than
    the allowable time to consider the problem relevant. Because the realtimeSinceStartup is
    assigned at a time in the past (not using it as a countdown timer)
    */

    void Start() {
        Animator animator = GetComponent<Animator>();
        animator.Play("boxloaderAnimation", 0, Conveyor.GetOtherConveyorTime(null));
        StartCoroutine(Loader());
    }

    void Update() {
    }

    IEnumerator Loader() {
        while (true) {
            // At most one resource is loaded per 0.75 s cycle because of the break below.
            foreach (Collider2D collider in Physics2D.OverlapCircleAll(getPosition2D(), MAX_INPUT_DISTANCE)) {
                Resource resource = collider.GetComponentInParent<Resource>();
                if (resource) {
                    BoxContainer container = getNearestBox(resource.type);
                    if (container) {
                        // A refused item, such as one that would overflow the box value, stays in
                        // place and the loop moves on to the next resource.
                        if (container.addResource(resource.type)) {
                            Destroy(resource.gameObject);

                            // TriggerAchievement returns early on repeats, so this runs on every
                            // load past 1000 items but sets the achievement once.
                            if(container.resourceQuantity >= 1000) {
                                AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_HUGE_BOX);
                            }

                            break; // Don't add anymore resources to this
                        }
                    } else if (WorldTipManager.ShouldShowBoxTips() && hasNearbyBoxOfAnyType()) {
                        if (!IsTipValid(WorldTipManager.TipType.LOADER_ONLY_ONE_THING_PER_BOX)) {
                            WorldTipManager.PlanTip(gameObject, WorldTipManager.TipType.LOADER_ONLY_ONE_THING_PER_BOX, this);
                        }
                        lastTypeMistmatchRealTime = Time.realtimeSinceStartup;
                    }
                }
            }

            checkAnyNearbyBoxes();

            yield return new WaitForSeconds(0.75f);
        }
    }

    private BoxContainer getNearestBox(Resource.ResourceType resourceType) {
        foreach (Collider2D collider in Physics2D.OverlapCircleAll(getPosition2D(), MAX_BOX_DISTANCE)) {
            // Returns the first qualifying box in overlap order, one that is empty or holds this
            // type.
            BoxContainer container = collider.GetComponentInParent<BoxContainer>();
            if (container) {
                if (container.resourceQuantity == 0 || container.resourceType == resourceType) {
                    return container;
                }
            }
        }
        return null;
    }

    private void checkAnyNearbyBoxes()
    {
        // With a box in range the timestamp stays old, so the queued tip turns invalid within a
        // second.
        if (hasNearbyBoxOfAnyType()) {
            return;
        }

        if (!IsTipValid(WorldTipManager.TipType.LOADER_REQUEST_EMPTY_BOX)) {
            WorldTipManager.PlanTip(gameObject, WorldTipManager.TipType.LOADER_REQUEST_EMPTY_BOX, this);
        }
        lastMissingBoxRealTime = Time.realtimeSinceStartup;
    }

    private bool hasNearbyBoxOfAnyType()
    {
        foreach (Collider2D collider in Physics2D.OverlapCircleAll(getPosition2D(), MAX_BOX_DISTANCE)) {
            BoxContainer container = collider.GetComponentInParent<BoxContainer>();
            if (container) {
                return true;
            }
        }

        return false;     
    }

    private Vector2 getPosition2D() {
        Vector3 pos3D = transform.position;
        return new Vector2(transform.position.x, transform.position.y);
    }

    /// <summary>
    /// Each type has its own one-second window; other types are never valid.
    /// </summary>
    public bool IsTipValid(WorldTipManager.TipType tip) {
        if (tip == WorldTipManager.TipType.LOADER_ONLY_ONE_THING_PER_BOX) {
            return (lastTypeMistmatchRealTime + TIME_TO_CONSIDER_PROBLEM_STILL_RELEVANT >
                    Time.realtimeSinceStartup);
        } else if (tip == WorldTipManager.TipType.LOADER_REQUEST_EMPTY_BOX) {
            return (lastMissingBoxRealTime + TIME_TO_CONSIDER_PROBLEM_STILL_RELEVANT >
                    Time.realtimeSinceStartup);
        }

        return false;
    }
}
