using UnityEngine;
using Priority_Queue;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Displays at world space near relevant objects like machines to explain things like
/// integration between several machines or input resource types to certain machines.
/// </summary>
public class WorldTipManager : MonoBehaviour {

    private const string WORLD_TIP_CHILD_NAME = "World Tip(Clone)";

    /// <summary>
    /// Indexed by (int)TipType, so entries must stay in the same order as the enum. RemoveTipVisual
    /// also finds a bubble by this localised text.
    /// </summary>
    static string[] tipStrings = new string[] {
        "Resource!  Drag this into machine input slot",
        "Resource!  Drag this into machine input slot",
        "Resource!  Drag this into machine input slot",
        "Weapon!  Sell this",

        "Place a box loader nearby?", // BOX_REQUEST_LOADER
        "Place a box unloader nearby?", // BOX_REQUEST_UNLOADER

        "Needs a nearby empty box to load into", // LOADER_REQUEST_EMPTY_BOX
        "Each box can only store one type of thing", // LOADER_ONLY_ONE_THING_PER_BOX

        "Needs a nearby filled box to unload from", // UNLOADER_REQUEST_FILLED_BOX
        "Cannot unload\nNearby box is empty", // UNLOADER_BOX_EMPTY
    };

    /// <summary>
    /// Order matters: queue priority is 1000 minus the ordinal, and IsTooAdvancedForThisTip hides
    /// tips by ordinal range.
    /// </summary>
    public enum TipType {
        RESOURCE_1, // In order of increasing complexity
        RESOURCE_2,
        RESOURCE_3,
        WEAPON_SELL,

        BOX_REQUEST_LOADER, // Not really a tip, triggers in BoxContainer if no box loaders or unloaders are nearby
        BOX_REQUEST_UNLOADER,

        LOADER_REQUEST_EMPTY_BOX, // Loader can't find an empty nearby box
        LOADER_ONLY_ONE_THING_PER_BOX, // Loader can't find a filled box of the right type

        UNLOADER_REQUEST_FILLED_BOX, // Unloader can't find a filled nearby box
        UNLOADER_BOX_EMPTY, // Unloader nearest box is empty
    };

    /// <summary>
    /// Static, so all callers share one active tip and one queue.
    /// </summary>
    private static WorldTipTracker activeTip;
    private static StablePriorityQueue<WorldTipTracker> tipPriorityQueue;

    // Use this for initialization
    public void Start () {
        StartCoroutine (CheckTips());
    }

    /// <summary>
    /// Essentially creates a sort of queue of tips to check. When the queue is first
    /// initialized, it takes the first one off immediately and shows the tip to the user.
    /// Meanwhile, whether or not a tip shows up, subsequent calls to PlanTip while
    /// the first tip is still showing (while they are queued), will add the tip to a
    /// priority queue. Each tip is added according to priority of which type of tip takes
    /// place and when it shows up again, the current tip will disappear and another one will
    /// appear. The tips should be able to gauge whether or not the object that requested the tip
    /// still wants help (is there a conveyor issue, am I missing resources from an input)
    /// and will remove themselves.
    /// </summary>
    public static void PlanTip(GameObject targetObject, TipType tipType, WorldTipRequestor requestor) {
        if (IsTooAdvancedForThisTip(tipType)) {
            return;
        }

        WorldTipTracker newTip = new WorldTipTracker(targetObject, tipType, requestor);

        // Created on the first request and holds up to 10000 trackers.
        if (tipPriorityQueue == null) {
            tipPriorityQueue = new StablePriorityQueue<WorldTipTracker>(10000);
        }

        // When the queue is full, the request is dropped rather than enqueued.
        if (tipPriorityQueue.Count == tipPriorityQueue.MaxSize) {
            return;
        }

        // Lower values leave the queue first, so later enum entries win. UNLOADER_BOX_EMPTY gets
        // 991 and shows before RESOURCE_1 at 1000.
        tipPriorityQueue.Enqueue(newTip, 1000 - (int)tipType);
    }

    public static void SpawnTip(GameObject targetObject, TipType tipType) {
        if (IsTooAdvancedForThisTip(tipType)) {
            return;
        }

        GameObject newTip = (GameObject)GameObject.Instantiate(
            Resources.Load<GameObject>("UI/World Tip"),
            targetObject.transform.position,
            Quaternion.identity);

        // Parented to the target so the bubble moves with it and is destroyed with it.
        newTip.transform.SetParent(targetObject.transform);
        newTip.SetActive(true);
        Text tipText = newTip.GetComponentInChildren<Text>();
        // RemoveTipVisual compares against this same localised string, so both must use the same
        // lookup.
        tipText.text = S._(tipStrings[(int)tipType]);
    }

    /// <summary>
    /// Runs once a second. The shown tip stays at the head of the queue. It leaves only when its
    /// target is destroyed or its requestor reports it invalid.
    /// </summary>
    private IEnumerator CheckTips() {
        while (true) {
            if (tipPriorityQueue != null && tipPriorityQueue.Count > 0) {
                // A destroyed target compares equal to null in Unity, so the active reference is
                // dropped.
                if (activeTip != null && activeTip.attached == null){
                    activeTip = null;
                }

                // Remove tips that are completed or are themselves obsolete
                if (activeTip != null && (object)activeTip != (object)tipPriorityQueue.First) {
                    RemoveTipVisual(activeTip.attached, activeTip.tipType);
                    activeTip = null;
                }

                // Take out any complete tips from the queue
                while (tipPriorityQueue.Count > 0 && tipPriorityQueue.First.attached == null) {
                    // Only the head is checked. Stale trackers further back are removed once they
                    // reach the head.
                    tipPriorityQueue.Dequeue();
                }

                while (tipPriorityQueue.Count > 0) {
                    // Trackers without a requestor are never judged invalid here and stay until
                    // their target is destroyed.
                    if (IsTooAdvancedForThisTip(tipPriorityQueue.First.tipType) ||
                        (tipPriorityQueue.First.requestor != null &&
                         !tipPriorityQueue.First.requestor.IsTipValid(tipPriorityQueue.First.tipType))) {

                        RemoveTipTracking(tipPriorityQueue.First.attached, tipPriorityQueue.First.tipType);
                    } else {
                        break;
                    }
                }

                if (activeTip == null && tipPriorityQueue.Count > 0){
                    activeTip = tipPriorityQueue.First;
                    SpawnTip(activeTip.attached, activeTip.tipType);
                }
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    public static bool IsTooAdvancedForThisTip(TipType tip) {
        // Without a Progression instance every tip is allowed, which also guards the Progression
        // use inside ShouldShowBoxTips. Example: at level 4 the four resource and weapon tips are
        // hidden, and once box tips are off, every type up to UNLOADER_BOX_EMPTY is hidden.
        if (Progression.getInstance() == null) {
            return false;
        }

        // Also these tips don't matter once you're prestiged a few times and are more experienced
        return ((int)Progression.getInstance().progressionLevel > 3 && (int)tip < (int)TipType.BOX_REQUEST_LOADER) ||
               (!ShouldShowBoxTips() && (int)tip <= (int)TipType.UNLOADER_BOX_EMPTY);
    }

    /// <summary>
    /// Removes only the bubble and leaves the tracker queued. If the target is gone, at most the
    /// stale head is dequeued.
    /// </summary>
    private static void RemoveTipVisual(GameObject attached, TipType tipType) {
        if (!attached) {
            if (tipPriorityQueue.Count > 0 &&
                tipPriorityQueue.First.attached == null) { // We should always remove stale tips
                tipPriorityQueue.Dequeue();
            }
            return;
        }

        // Only clear from the queue if it's the active tip
        if (activeTip != null && activeTip.attached == attached) {
            activeTip = null;
        }

        // Remove the tip bubble
        for (int i = 0; i < attached.transform.childCount; ++i) {
            // Matching on both name and text leaves other tips' bubbles on the same object.
            // Destroy is deferred to the end of the frame, so the child count does not change
            // during this loop.
            GameObject child = attached.transform.GetChild(i).gameObject;
            if (child.name == WORLD_TIP_CHILD_NAME &&
                child.GetComponentInChildren<Text>().text == S._(tipStrings[(int)tipType])) {

                GameObject.Destroy(child);
            }
        }
    }

    /// <summary>
    /// Removes both the bubble and the tracker.
    /// </summary>
    private static void RemoveTipTracking(GameObject attached, TipType tipType) {
        if (!attached) {
            if (tipPriorityQueue.Count > 0 &&
                tipPriorityQueue.First.attached == null) { // We should always remove stale tips
                tipPriorityQueue.Dequeue();
            }
            return;
        }

        RemoveTipVisual(attached, tipType);

        // Only clear from the queue if it's the active tip
        if (activeTip != null && activeTip.attached == attached) {
            activeTip = null;
        }

        // Only the head is dequeued; a tracker for this object deeper in the queue remains.
        if (tipPriorityQueue.Count > 0 &&
            tipPriorityQueue.First.attached == attached) {

            tipPriorityQueue.Dequeue();
        }

        Transform worldTip = attached.transform.FindChild(WORLD_TIP_CHILD_NAME);
        if (worldTip) { // Destroy if it exists
            GameObject.Destroy(worldTip.gameObject);
        }
    }

    /// <summary>
    /// Box tips stop at level 6 or after the first promotion. Progression.getInstance() is used
    /// without a null check, so an instance must exist.
    /// </summary>
    public static bool ShouldShowBoxTips() {
        return (int)Progression.getInstance().progressionLevel < 6 &&
               Progression.getInstance().timesPromoted == 0;
    }

    /// <summary>
    /// A priority queue node for the priority tips queue, which stores the object the tip is
    /// attached to, the type of tip, and scripts that want to determine status of the tip
    /// over time.
    /// </summary>
    public class WorldTipTracker : StablePriorityQueueNode {

        public GameObject attached { get; private set; }
        public TipType tipType { get; private set; }
        public WorldTipRequestor requestor { get; private set; } // Some tips need to update even if there are other queueable tips like box loader

        public WorldTipTracker(GameObject attached, TipType tipType, WorldTipRequestor requestor) {
            this.attached = attached;
            this.tipType = tipType;
            this.requestor = requestor;
        }
    }
}
