using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Priority_Queue;

/// <summary>
/// A basic box for storing and moving around stuff.
/// </summary>
public class BoxContainer : MonoBehaviour, WorldTipRequestor {

    public Resource.ResourceType resourceType;
    public int resourceQuantity;

    /// <summary>
    /// One second, longer than the 0.75 s poll, so a tip stays valid while the problem persists
    /// across polls.
    /// </summary>
    private const float TIME_TO_CONSIDER_PROBLEM_STILL_RELEVANT = 1;

    //Last time this box queried to see if it had any loaders/unloaders nearby
    private float lastRequestLoaderUnloaderRealTime;
    /*What we use the Unity real-time for instead of worry about pausing is
    causing problems in the logic (a pause would expire, for example, the missingBox timer) is
    we below check to see if realtimeSinceStartup - lastMissingBoxRealTime is less than
    the allowable time to consider the problem relevant. Because the realtimeSinceStartup is
    assigned at a time in the past (not using it as a countdown timer)
    */

	void Start () {
        StartCoroutine(valueUpdater());
    }

    void Update () {
    }

    public virtual bool addResource(Resource.ResourceType incomingResource)
    {
        // An empty box takes whatever type arrives first; after that only the stored type is
        // accepted.
        if (resourceQuantity == 0 || incomingResource == resourceType)
        {
            resourceType = incomingResource;
            try {
                // Refuses an item that would push the total value past int.MaxValue. For example,
                // at 1,000,000 per item the box stops at 2147 items.
                int valueWithOneMore = checked(Resource.getResourceValue(resourceType) * (resourceQuantity + 1));
            } catch (System.OverflowException) {
                return false;
            }
            resourceQuantity++;
            return true;
        }
        else
        {
            return false;
        }
    }

    public virtual string getTooltip()
    {
        if (resourceQuantity <= 0)
        {
            return S._("Empty Box");
        }
        else
        {
            return S._("{0}x {1} box", new object[]{resourceQuantity, 
                                                    Resource.getResourceDisplayName(resourceType, true)});
        }
    }

    public virtual int getValue()
    {
        // An empty box is worth 1, not 0.
        if (resourceQuantity == 0)
        {
            return 1;
        }
        else
        {
            int newVal = 0;
            try {
                newVal = checked(resourceQuantity * Resource.getResourceValue(resourceType));
            } catch (System.OverflowException) {
                // Overflow clamps to Int32.MaxValue instead of wrapping.
                newVal = System.Int32.MaxValue;
            }
            return newVal;
        }
    }

    /// <summary>
    /// Updates the contents of the box (i.e. "getValue()" above) for the tooltips
    /// because we no longer select it by default, and also checks nearby loaders/unloaders
    /// </summary>
    IEnumerator valueUpdater()
    {
        while (true)
        {
            // Adds an ItemData if missing, checked every cycle.
            ItemData itemData = GetComponent<ItemData>();
            if (!itemData)
            {
                itemData = gameObject.AddComponent<ItemData>();
            }

            checkAnyNearbyLoaderUnloader();
            yield return new WaitForSeconds(0.75f);
        }
    }

    private void checkAnyNearbyLoaderUnloader()
    {
        // With a loader or unloader in range the timestamp is not refreshed, so a queued box tip
        // turns invalid within a second and the manager drops it.
        if (hasNearbyLoaderUnloader()) {
            return;
        }

        // Plans only when no tip is currently valid, so a new tracker is not queued every cycle.
        // The refresh below keeps the existing one alive.
        if (!IsTipValid(WorldTipManager.TipType.BOX_REQUEST_LOADER)) {
            // Note that we don't depend on a loader or unloader to request the new box...
            if (resourceQuantity > 0) {
                // A filled box asks for an unloader, an empty one for a loader.
                WorldTipManager.PlanTip(gameObject, WorldTipManager.TipType.BOX_REQUEST_UNLOADER, this);
            } else {
                WorldTipManager.PlanTip(gameObject, WorldTipManager.TipType.BOX_REQUEST_LOADER, this);
            }
        }

        lastRequestLoaderUnloaderRealTime = Time.realtimeSinceStartup;
    }

    private bool hasNearbyLoaderUnloader()
    {
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, BoxLoader.MAX_BOX_DISTANCE);
        for (int i = 0; i < colliders.Length; ++i)
        {
            BoxLoader loader = colliders[i].GetComponentInParent<BoxLoader>();
            BoxUnloader unloader = colliders[i].GetComponentInParent<BoxUnloader>();
            if (loader || unloader)
            {
                return true;
            }
        }
        return false;
    }

    public virtual bool IsTipValid(WorldTipManager.TipType tip) {
        // Only the two box tips can be valid; any other type returns false.
        return ((tip == WorldTipManager.TipType.BOX_REQUEST_LOADER ||
                 tip == WorldTipManager.TipType.BOX_REQUEST_UNLOADER) &&
                (lastRequestLoaderUnloaderRealTime + TIME_TO_CONSIDER_PROBLEM_STILL_RELEVANT >
                Time.realtimeSinceStartup));
    }
}
