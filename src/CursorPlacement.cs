/*
 * Drives mouse and touch interaction with the play field through one per-frame Update. Update
 * moves this object and its translucent preview ghost child to the world cursor. It then handles,
 * in turn, buying the selected item, click and drag-rectangle selling, picking up, dragging,
 * rotating and dropping placed items, and flagging camera panning. Buying is entered through
 * setPlacementMode with a JSON description of the item, and selling through setSellMode; turning
 * either on switches the other off, and both drop any held object. A pinch with two or more
 * touches sets cancelPlacementThisMouseUp, so the release that ends it neither buys nor sells.
 */
using System;
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

//This script handles the placement logic for buiding box, producing machines, selling, and moving machines
public class CursorPlacement : MonoBehaviour
{

    /// <summary>
    /// Screen distance in pixels the pointer must travel between press and release for a sell click
    /// to become a rectangle sell; shorter moves sell only the single object under the cursor.
    /// </summary>
    const float MIN_SCREEN_COORDS_FOR_SELL_DRAG = 15f;
    // A failed purchase flashes red.  This is the duration of the fade from red back to white.
    const float DURATION_OF_BUYFAIL_FADE = 1.0f;

    // A "fuzzy" click selects a local object.  The size of the fuzzy click is expresed
    // as this proportion of the overall height of the screen.  That's a magic number, but 
    // haven't found a good way to make it depend on the resolution of the device.  Changes to
    // this value will have varying effects on different phones and tablets.
    public const float FINGER_FUZZY_DISTANCE = 0.16f;

    /// <summary>
    /// While true, each qualifying left release over the floor buys another copy of placementData's
    /// item, until cash or inventory runs out.
    /// </summary>
    bool activelyPlacing = false;  //really a dumb name.  activelyPlacing means placing multiple of the same item

    /// <summary>
    /// Edge flags for the Rotate axis, so holding the key rotates only once: the first guards the
    /// preview rotation, the second the rotation of a held object.
    /// </summary>
    bool rotateWasDown1 = false;
    bool rotateWasDown2 = false;

    /// <summary>
    /// The placed item being dragged; set on a left press over an object with ItemData and cleared
    /// by dropObject.
    /// </summary>
    GameObject objectBeingCurrentlyMoved = null;
    /// <summary>
    /// CursorOnTop reads these three flags to choose its sprite; canMoveAnObject is recomputed in
    /// every Update that gets past the early returns.
    /// </summary>
    public bool sellMode { get; private set; }
    public bool currentlyMovingObject { get; private set; }
    public bool canMoveAnObject { get; private set; }
    /// <summary>
    /// JSON for the item being bought; the keys read are prefab, cost, name, preview,
    /// inventoryTypeID, resourceType and resourceQuantity.
    /// </summary>
    SimpleJSON.JSONNode placementData = null;
    /// <summary>
    /// Looked up again in Update whenever it is null.
    /// </summary>
    Camera gameCamera;

    /// <summary>
    /// Always one of 0, 270, 180 or 90: rotate steps it down by 90 and wraps, and setPlacementMode
    /// resets it to 0 unless the same item stays selected.
    /// </summary>
    int degreesRotation = 0;  //the amount that buy preview images and objects are rotated
    AudioClip beginPickupSFX;
    AudioClip placeSFX;
    AudioSource audioSource;

    /// <summary>
    /// White at 60% alpha, set on the ghost sprite so it looks translucent;
    /// setPreviewGhostVisibility swaps it with Color.clear to hide the ghost.
    /// </summary>
    Color ghostColor;
    static CursorPlacement instance;
	// Use this for initialization
	void Start ()
	{
	    sellMode = false;
	    currentlyMovingObject = false;
	    canMoveAnObject = false;

	    // A second instance only logs a warning and then replaces the static reference, so
	    // getInstance returns the last one started.
	    if (instance != null)
	    {
	        Debug.LogWarning("There is already a CursorPlacement object!  Only one should exist.");
	    }
	    instance = this;

	    ghostColor = new Color(1, 1, 1, .6f);
	    beginPickupSFX = Resources.Load<AudioClip>("SFX/ItemPickUp");
	    placeSFX = Resources.Load<AudioClip>("SFX/ItemDrop");
	    audioSource = GetComponent<AudioSource>();
	    // Requires an object named marqueeSell in the scene when Start runs.
	    marqueeSell = GameObject.Find("marqueeSell").GetComponent<Image>();
	    camera = FindObjectOfType<Camera>();
	}

	// Update is called once per frame
    void Update()
    {

        // While a modal page is up, nothing on the field reacts, including the mode keys and
        // panning.
        if (UIManager.instance.IsModalPageShown())
            return;

        if (gameCamera == null)
        {
            gameCamera = FindObjectOfType<Camera>();
        }
        Vector3 cursorPos = gameCamera.ScreenToWorldPoint(Input.mousePosition);
        // The cursor is placed at z -1; a held object keeps its own z (see the drag step below).
        cursorPos.z = -1;

        // Rotating this object turns the ghost child with it; the same rotation is given to newly
        // bought objects.
        Quaternion rotation = Quaternion.AngleAxis(degreesRotation, Vector3.forward);
        transform.rotation = rotation;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Through setPlacementMode(false), Escape also ends any placement and drops a held
            // object.
            setSellMode(false);
        }

        // The Sell axis only acts while the buy panel is open: it swaps to the menu panel, enters
        // sell mode and skips the rest of the frame.
        if (UIManager.instance.buyPanel.activeSelf && Input.GetAxis("Sell") == 1)
        {
            UIManager.instance.buyPanel.SetActive(false);
            UIManager.instance.menuPanel.SetActive(true);
            setSellMode(true);
            return;
        }
        string prefabName;
        if (activelyPlacing)
        {
            prefabName = (string)placementData["prefab"];
            // Resources, walls and black holes follow the cursor freely; every other prefab snaps
            // to the grid through Snap.SnapBlock.
            switch (prefabName)
            {
                case "resource":
                    break;
                case "Entities/wall":
                    break;
                case "Entities/blackHole":
                    break;
                default:
                    cursorPos = Snap.SnapBlock(cursorPos);
                    break;
            }
        }else if (currentlyMovingObject && objectBeingCurrentlyMoved != null &&
                  !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            // A held object snaps or not by its own prefab name, which ItemData stores when the
            // object is bought.
            ItemData data = objectBeingCurrentlyMoved.GetComponent<ItemData>();
            if (data)
            {
                switch (data.prefabName)
                {
                    case "resource":
                        break;
                    case "Entities/wall":
                        break;
                    case "Entities/blackHole":
                        break;
                    default:
                        cursorPos = Snap.SnapBlock(cursorPos);
                        break;
                }
            }
        }
        this.transform.position = cursorPos;
        // True only when a tile named Floor Tile is under the cursor; purchases and drags depend
        // on it.
        bool mouseInBounds = GetMouseInGameBounds();

        /// Clic pour acheter un item ***
        if (activelyPlacing &&
            !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() &&
            Input.touchCount < 2 &&
            !cancelPlacementThisMouseUp &&
            mouseInBounds &&
            Input.GetMouseButtonUp(0))
        {
            //Place an item into the scene
            if ((ulong)GameManager.getInstance().cash >= (ulong)placementData["cost"].AsInt)
            {
                // name is the Resources path of the prefab; it is also stored on ItemData so later
                // snapping can look it up.
                string name = (string)placementData["prefab"];
                GameObject newObject = (GameObject) Instantiate(Resources.Load(name), cursorPos, rotation);
                ItemData newData = newObject.AddComponent<ItemData>();
                // Resale value is 70% of the cost, truncated: a cost of 125 gives 87.5, stored as
                // 87.
                newData.machineValue = (int)(placementData["cost"].AsDouble * 0.7);
                newData.prefabName = name;
                // An inventoryTypeID marks an item taken from the inventory; its ItemInformation
                // links the placed object back to that inventory type.
                if (placementData["inventoryTypeID"] != null)
                {
                    newData.inventoryInformation = new InventoryManager.ItemInformation();
                    newData.inventoryInformation.type = placementData["inventoryTypeID"].AsInt;
                }

                if (name == "resource")
                {
                    Resource rs = newObject.GetComponent<Resource>();
                    // resourceType is parsed case-insensitively; Enum.Parse throws if the text
                    // names no ResourceType.
                    rs.setResourceType((Resource.ResourceType) Enum.Parse(typeof (Resource.ResourceType),
                        (string) placementData["resourceType"], true), true);
                }
                else
                {
                    // Other items get their own AudioSource that plays the placement sound at 10%
                    // volume.
                    AudioSource newAudioSource = newObject.AddComponent<AudioSource>();
                    newAudioSource.volume = 0.1f;

                    newAudioSource.PlayOneShot(Resources.Load<AudioClip>("SFX/ItemPlace"));
                }
                if (name == "Entities/box")
                {
                    BoxContainer bc = newObject.GetComponent<BoxContainer>();
                    // A box starts filled only when resourceQuantity is positive; otherwise it
                    // keeps the contents its prefab has.
                    if (placementData["resourceQuantity"].AsInt > 0)
                    {
                        bc.resourceQuantity = placementData["resourceQuantity"].AsInt;
                        bc.resourceType = (Resource.ResourceType) Enum.Parse(typeof(Resource.ResourceType), (string)placementData["resourceType"], true);
                    }

                }
                GameManager gm = GameManager.getInstance();
                // The earlier cash >= cost check keeps this ulong subtraction from wrapping below
                // zero.
                gm.cash = (ulong)gm.cash - (ulong)placementData["cost"].AsInt;

                if (name == "Entities/one input machine")
                {
                    Progression.getInstance().hasBoughtMachine = true;
                }

                if (placementData["inventoryTypeID"] != null)
                {
                    InventoryWindow.GetInstance().recalculatePlacedItemQuantity();
                    // Once no more of this inventory item are available, placement mode ends so
                    // further clicks do not try to place it.
                    if (!InventoryWindow.GetInstance().getButtonForItem(placementData["inventoryTypeID"].AsInt).hasAvailable())
                    {
                        setPlacementMode(false);
                    }
                }
            }
            else
            {
                // With too little cash, a fail sound plays through the UI canvas and the time is
                // recorded to start the red flash below.
                AudioClip buyfailClip = Resources.Load<AudioClip>("SFX/BuyFail");
                PlaySoundViaUI(buyfailClip);
                timeOfLastBuyFailure = Time.unscaledTime;
            }
        }

        //Flash buy failure indicator as necessary.
        if (timeOfLastBuyFailure + DURATION_OF_BUYFAIL_FADE - Time.unscaledTime + 1.0f > 0f)
        {
            Text cashTotalText = UIManager.instance.infoPanel.GetComponentInChildren<Text>();
            // The Lerp factor is the time left in the fade. A failure at 10.0 s read at 10.25 s
            // gives 0.75, mostly red. Lerp clamps factors at or below 0 to white, which the text
            // is still set to for one more second.
            cashTotalText.color = Color.Lerp(Color.white, Color.red, (timeOfLastBuyFailure + DURATION_OF_BUYFAIL_FADE - Time.unscaledTime));
        }


        if (Application.isMobilePlatform)
        {
            // On mobile the ghost shows only while a shop item is being dragged onto the field.
            setPreviewGhostVisibility(ShopItem.currentlyDraggingNewObjectOntoField);
        }

        // Rotates the preview once per press: the flag stays set until the axis leaves 1.
        if (!rotateWasDown1 && ( Input.GetAxis("Rotate") == 1))
        {
            rotateWasDown1 = true;
            rotate();
        }
        else if (Input.GetAxis("Rotate") != 1)
        {
            rotateWasDown1 = false;
        }
        if (Input.GetMouseButtonUp(0) && sellMode &&
            !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() && Input.touchCount < 2 &&
            !cancelPlacementThisMouseUp)
        {

            //mouse up, if we dragged far enough, will sell all objects found in the rectangle.  Otherwise it will sell the one clicked.
            if (Vector2.Distance(sellDragStartScreenCoord, Input.mousePosition) >= MIN_SCREEN_COORDS_FOR_SELL_DRAG)
            {
                // Converts with the camera found in Start rather than gameCamera; OverlapAreaAll
                // accepts the two world corners in any order.
                Vector2 startWorldCoord = camera.ScreenToWorldPoint(sellDragStartScreenCoord);
                Vector2 endWorldCoord = camera.ScreenToWorldPoint(Input.mousePosition);
                Collider2D[] inRect = Physics2D.OverlapAreaAll(startWorldCoord, endWorldCoord);

                bool playSound = true;

                foreach (var colli in inRect)
                {
                    // Only colliders with a Resource component are sold by a drag; other objects
                    // inside the rectangle stay.
                    Resource rs = colli.GetComponent<Resource>();
                    if (rs)
                    {
                        Sell(rs.gameObject, playSound);
                        //it's important that we only play 1 sell sound max.
                        playSound = false;
                    } 

                }
            }
            else
            {
                // A short click sells whatever GetTopObjectMouseOver picks, not only resources.
                GameObject sellObject = GetTopObjectMouseOver();
                if (sellObject != null)
                {
                    Sell(sellObject);
                }
            }
        }
        else if (Input.GetMouseButtonDown(0) && sellMode &&
            Input.touchCount < 2 &&
            !cancelPlacementThisMouseUp)
        {
            // Records the press point in screen pixels; the release branch above and the marquee
            // both measure from it.
            sellDragStartScreenCoord = Input.mousePosition;
        }

        /// Marquee ***

        if (sellMode && Input.touchCount < 2 && Input.GetMouseButton(0) && Vector2.Distance(sellDragStartScreenCoord, Input.mousePosition) >= MIN_SCREEN_COORDS_FOR_SELL_DRAG)
        {
            // The marquee shows only while the button is held past the drag threshold, so a plain
            // click never draws it.
            marqueeSell.enabled = true;
            //get the topleft corner

            Vector2 topLeft = new Vector2(0, 0);
            // topLeft ends up holding the smaller x and y of the two points and bottomRight the
            // larger, whichever way the drag went.
            Vector2 bottomRight = new Vector2(0, 0);
            if (sellDragStartScreenCoord.x < Input.mousePosition.x)
            {
                topLeft.x = sellDragStartScreenCoord.x;
                bottomRight.x = Input.mousePosition.x;
            }
            else
            {
                topLeft.x = Input.mousePosition.x;
                bottomRight.x = sellDragStartScreenCoord.x;
            }
            if (sellDragStartScreenCoord.y < Input.mousePosition.y)
            {
                topLeft.y = sellDragStartScreenCoord.y;
                bottomRight.y = Input.mousePosition.y;
            }
            else
            {
                topLeft.y = Input.mousePosition.y;
                bottomRight.y = sellDragStartScreenCoord.y;
            }
            // For example, a press at (100, 300) with the pointer at (40, 500) gives corners (40,
            // 300) and (100, 500) and a size of 60 by 200 pixels.
            Vector2 tempSize = new Vector2(Mathf.Abs(topLeft.x - bottomRight.x), Mathf.Abs(topLeft.y - bottomRight.y));

            //get canvas size
            GameObject UICanvas = GameObject.Find("UI Canvas");
            // sizeDelta is in canvas units, so the pixel size is divided by the canvas scale: at
            // scale 2, 60 by 200 pixels becomes 30 by 100.
            Vector3 canvasscale = UICanvas.GetComponent<RectTransform>().localScale;

            //do math.
            tempSize.x = tempSize.x / canvasscale.x;
            tempSize.y = tempSize.y / canvasscale.y;
            //apply it all to the image.
            marqueeSell.transform.position = topLeft;
            marqueeSell.rectTransform.sizeDelta = tempSize;
        }
        else
        {
            marqueeSell.enabled = false;
        }
        
        // Cleared every frame and set again only when idle (not placing, selling or holding) over
        // a top object that has ItemData.
        canMoveAnObject = false;
        //Pick up, movement, and drop logic for already placed objects
        GameObject topObject = GetTopObjectMouseOver();
        if (!activelyPlacing && !sellMode && !currentlyMovingObject && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() && topObject != null)
        {
            ItemData itemData = topObject.GetComponent<ItemData>();
            if (itemData)
            {
                canMoveAnObject = true;
            }
        }
        // Panning is flagged only when the cursor is over no selectable object; the flag is handed
        // to CameraControl.
        if (topObject == null || (topObject != null && topObject.name == "Floor Tile"))
        {
            // touchCount == 1 is tested before Input.touches[0] is read, so the short-circuit
            // keeps that index valid.
            if (Input.GetMouseButton(0) && !currentlyMovingObject && Input.touchCount == 1 && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() && !sellMode && !ShopItem.currentlyDraggingNewObjectOntoField)
            {
                CameraControl.instance.touchPanDown = true;
            }

        }

        if (topObject == null || (topObject != null && topObject.name == "Floor Tile"))
        {
            // A right-button drag pans with the mouse; it is allowed with at most one touch and
            // while nothing is held.
            if (Input.GetMouseButton(1) && Input.touchCount <= 1 && !currentlyMovingObject && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                CameraControl.instance.mousePanDown = true;
            }
        }


        // The drop check comes first, so a release ends a drag before the pickup and move branches
        // are considered; the object stays where the last move left it.
        if (Input.GetMouseButtonUp(0) && currentlyMovingObject && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            audioSource.PlayOneShot(placeSFX);
            dropObject();
        }
        else if (Input.GetMouseButtonDown(0) && !activelyPlacing && !sellMode && !currentlyMovingObject && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() && Input.touchCount < 2)
        {
            // Only objects carrying ItemData can be picked up.
            GameObject newTopObject = GetTopObjectMouseOver();
            if (newTopObject != null)
            {
                ItemData itemData = newTopObject.GetComponent<ItemData>();
                if (itemData)
                {
                    currentlyMovingObject = true;
                    objectBeingCurrentlyMoved = newTopObject;
                    audioSource.PlayOneShot(beginPickupSFX);
                }
            }
        }
        else if (currentlyMovingObject && objectBeingCurrentlyMoved != null &&
                 !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            //The currently moving object new position is updated
            Vector3 newPos = cursorPos;
            // The held object keeps its own z so its depth does not change while dragged; x and y
            // already include any grid snapping from above.
            newPos.z = objectBeingCurrentlyMoved.transform.position.z;

            //Only move the object if the mouse is in the game bounds
            if (mouseInBounds)
            {
                // Outside the floor, the object stays at its last in-bounds position.
                objectBeingCurrentlyMoved.transform.position = newPos;
            }

            //The currently moving object is updated to rotate, if so desired
            if (!rotateWasDown2 && Input.GetAxis("Rotate") == 1)
            {
                rotateWasDown2 = true;
                // Turns the held object by -90 degrees about z. On the same press the preview
                // rotation above also fires, since each step has its own edge flag.
                objectBeingCurrentlyMoved.transform.Rotate(Vector3.forward, -90);
            }
            else if (Input.GetAxis("Rotate") != 1)
            {
                rotateWasDown2 = false;
            }
        }

        //Checks if the cursor placement needs to snap back to its object
        if (cancelPlacementThisMouseUp && Input.GetMouseButtonUp(0))
        {
            // The release that ends a pinch is used up here. This runs after the buy and sell
            // checks, so they still see the flag set on that frame. The ghost is then shown again.
            cancelPlacementThisMouseUp = false;
            setPreviewGhostVisibility(true);
        }
        else if (Input.touchCount > 1)
        {
            // With two or more touches, the ghost is hidden once and the flag is set, blocking buy
            // and sell on the coming release.
            if (!cancelPlacementThisMouseUp)
            {
                setPreviewGhostVisibility(false);
            }

            cancelPlacementThisMouseUp = true;
        }

        if (Input.touchCount == 0)
        {
            // With no touches, any shop drag is over; on a desktop without touch this clears the
            // flag every frame.
            ShopItem.currentlyDraggingNewObjectOntoField = false;
        }
	}

    /// <summary>
    /// Returns the selectable object under the cursor: among point hits with a SpriteRenderer,
    /// other than Floor Tile, the one with the highest sortingOrder, with ties keeping the first
    /// hit. When nothing is hit and a finger is down, it falls back to a fuzzy circle search. It
    /// returns null when both find nothing.
    /// </summary>
    public GameObject GetTopObjectMouseOver(){
        int topSortingOrder = Int32.MinValue;
        GameObject topObject = null;

        //Use a raycast to determine the sorting orders of objects on the mouse
        RaycastHit2D[] hit = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
        // With a zero direction, RaycastAll returns only the colliders overlapping the cursor
        // point.
        foreach (RaycastHit2D item in hit) {
            if (item.collider != null)
            {
                SpriteRenderer sprite = item.collider.gameObject.GetComponent<SpriteRenderer>();
                if (sprite && sprite.sortingOrder > topSortingOrder && item.collider.transform.name != "Floor Tile") {
                    topSortingOrder = sprite.sortingOrder;
                    topObject = item.collider.gameObject;
                }
            }
        }

        if (topObject != null)
        {
            return topObject;
        }

        //Rien touché avec le touché d'écran standard, on cherche un fuzzy
        float closestDistance = Single.MaxValue;
        // The fuzzy search runs only for touch input; with a mouse, a miss returns null.
        if (Input.touchCount >= 1)
        {
            Vector3 mouseLocation = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            // The radius scales with the orthographic size and is capped at 0.64 world units: a
            // size of 3 gives 0.48, while a size of 5 would give 0.8 and is cut to 0.64.
            float fuzzyRadius = FINGER_FUZZY_DISTANCE * Camera.main.orthographicSize;
            if (fuzzyRadius > 0.64)
                fuzzyRadius = 0.64f;

            Collider2D[] circledObjects = Physics2D.OverlapCircleAll(mouseLocation, fuzzyRadius);
            foreach (var circledObject in circledObjects)
            {
                SpriteRenderer spriteRenderer = circledObject.gameObject.GetComponent<SpriteRenderer>();
                if (spriteRenderer)
                {
                    // Distance is measured to the object's transform position, not to the collider
                    // edge.
                    float distanceToThisObject = Vector2.Distance(spriteRenderer.transform.position, mouseLocation);
                    // A higher sorting order always takes the spot; at an equal order, a closer
                    // object does.
                    if ((spriteRenderer.sortingOrder > topSortingOrder || spriteRenderer.sortingOrder == topSortingOrder && distanceToThisObject < closestDistance) && circledObject.transform.name != "Floor Tile")
                    {
                        //priorize by sorting order first.  if anything non floor is here.  then grab the closest
                        topSortingOrder = spriteRenderer.sortingOrder;
                        topObject = circledObject.gameObject;
                        closestDistance = distanceToThisObject;
                    }
                }
            }
        }
        return topObject;

    }

    /// <summary>
    /// True when any collider under the cursor point belongs to an object named Floor Tile,
    /// whatever lies on top of it.
    /// </summary>
    public bool GetMouseInGameBounds () {
        //Use a raycast to determine whether a floor tile is under the mouse
        RaycastHit2D[] rayCastInfo = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
        foreach (RaycastHit2D item in rayCastInfo)
        {
            if (item.collider != null)
            {
                if (item.collider.transform.name == "Floor Tile")
                {
                    return true;
                }
            }
        }

        return false;
    }

    //Rotates the preview ghost and rotates the moving object
    public void rotate()
    {
        // Steps 0 → 270 → 180 → 90 → 0: from 0 the subtraction gives -90, which wraps to 270. Only
        // the buy window's preview image is turned here; the ghost follows through
        // transform.rotation in Update.
        degreesRotation -= 90;
        if (degreesRotation < 0) degreesRotation = 270;
        Quaternion setRotation = Quaternion.AngleAxis(degreesRotation, Vector3.forward);
        BuyWindow.GetInstance().previewImage.transform.rotation = setRotation;
    }

    /// <summary>
    /// Releases the held object without moving it; setPlacementMode calls this, so switching modes
    /// never leaves an object attached.
    /// </summary>
    public void dropObject() {
        currentlyMovingObject = false;
        objectBeingCurrentlyMoved = null;
    }

    public void setNormalCursorMode() {
        setPlacementMode(false);
    }

    public void toggleSellMode()
    {
        setSellMode(!sellMode);
    }

    /// <summary>
    /// Sets the mode and then always ends placement and drops any held object, even when leaving
    /// sell mode. While active, the panels turn red and the Sell button gets a check mark and a
    /// green tint. Any exception while restyling is caught and ignored, so the mode flag and the
    /// placement reset still take effect.
    /// </summary>
    public void setSellMode(bool sellMode) {
        this.sellMode = sellMode;
        setPlacementMode(false);
        try
        {

            if (sellMode)
            {
                UIManager.instance.menuBackgroundPanel.GetComponent<UnityEngine.UI.Image>().color = Color.red;
                UIManager.instance.infoPanel.GetComponent<UnityEngine.UI.Image>().color = Color.red;
                UIManager.instance.goalPanel.GetComponent<UnityEngine.UI.Image>().color = Color.red;


                Transform t = UIManager.instance.menuPanel.transform.FindChild("Panel").FindChild("MenuButton Sell");
                t.GetComponentInChildren<Text>().text = " ✓ "+S._("Sell") + " ";
                t.GetComponent<Image>().color = new Color(82.0f / 255.0f, 1, 133.0f / 255.0f);
            }
            else
            {
                UIManager.instance.menuBackgroundPanel.GetComponent<UnityEngine.UI.Image>().color = Color.white;
                UIManager.instance.infoPanel.GetComponent<UnityEngine.UI.Image>().color = Color.white;
                UIManager.instance.goalPanel.GetComponent<UnityEngine.UI.Image>().color = Color.white;
                Transform t = UIManager.instance.menuPanel.transform.FindChild("Panel").FindChild("MenuButton Sell");
                t.GetComponentInChildren<Text>().text = S._("Sell");
                t.GetComponent<Image>().color = Color.white;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Drops any held object and destroys the old ghost first. Turning on clears sell mode and
    /// builds a fresh ghost child from placementData's preview sprite. It shows the same sprite in
    /// the buy window's preview, or in the inventory window's for inventory items. Turning off
    /// hides and clears both previews and stores null data.
    /// </summary>
    public void setPlacementMode(bool activelyPlacing, JSONNode placementData = null) {
        dropObject();
        clearChildren();
        this.activelyPlacing = activelyPlacing;

        // Rotation is kept only when placement is switched on directly over an earlier placement
        // whose name matches. Turning off stores null data, so the next selection after that
        // starts at 0.
        if (!activelyPlacing || placementData == null || this.placementData == null || (activelyPlacing && (this.placementData["name"].ToString() != placementData["name"].ToString()))) {
            degreesRotation = 0;
        }
        this.placementData = placementData;
        if (activelyPlacing) {
            sellMode = false;
            GameObject placementPreview = new GameObject("Placement Preview");
            placementPreview.transform.SetParent(this.transform, false);
            SpriteRenderer previewSpriteRenderer = placementPreview.AddComponent<SpriteRenderer>();
            previewSpriteRenderer.sprite = Resources.Load<Sprite>((string)placementData["preview"]);
            previewSpriteRenderer.color = ghostColor;
            UnityEngine.UI.Image image = BuyWindow.GetInstance().previewImage;
            if (placementData != null)
            {
                if (placementData["inventoryTypeID"] != null)
                {
                    image = InventoryWindow.GetInstance().previewImage;
                }
            }
            image.sprite = previewSpriteRenderer.sprite;
            image.transform.rotation = Quaternion.AngleAxis(degreesRotation, Vector3.forward);
            image.gameObject.SetActive(true);
        } else {
            BuyWindow.GetInstance().previewImage.gameObject.SetActive(false);
            BuyWindow.GetInstance().previewImage.sprite = null;
            BuyWindow.GetInstance().previewImage.transform.rotation = Quaternion.identity;
            InventoryWindow.GetInstance().previewImage.gameObject.SetActive(false);
            InventoryWindow.GetInstance().previewImage.sprite = null;
            InventoryWindow.GetInstance().previewImage.transform.rotation = Quaternion.identity;
        }
        SpriteRenderer spriteRenderer = this.GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Hides the ghost by making its sprites fully transparent rather than destroying them, so
    /// showing it again only restores ghostColor.
    /// </summary>
    public void setPreviewGhostVisibility(bool visible) {
        for (int i = 0; i < this.gameObject.transform.childCount; i++) {
            SpriteRenderer childSpriteRenderer = this.gameObject.transform.GetChild(i).GetComponent<SpriteRenderer>();
            if (childSpriteRenderer) {
                if (visible) {
                    childSpriteRenderer.color = ghostColor;
                } else {
                    childSpriteRenderer.color = Color.clear;
                }
            }
        }
    }

    void clearChildren () {
        // Destroy takes effect at the end of the frame, so old ghosts still count as children for
        // the rest of this frame.
        for (int i = this.transform.childCount - 1; i >= 0; i--) {
            Destroy(this.transform.GetChild(i).gameObject);
        }
    }

    public static CursorPlacement getInstance()
    {
        return instance;
    }

    /// <summary>
    /// Plays through the UI Canvas's AudioSource and does nothing if the canvas or its source is
    /// missing.
    /// </summary>
    public static void PlaySoundViaUI (AudioClip audioClip)
    {
        GameObject canvas = UnityEngine.GameObject.Find("UI Canvas");
        if (canvas)
        {
            AudioSource source = canvas.GetComponent<AudioSource>();
            if (source)
            {
                source.PlayOneShot(audioClip);
            }
        }
    }


    /// <summary>
    /// The sale value is read before anything is destroyed. Resources and boxes are reported to
    /// Progression with their type and count. The sell sound plays unless playSound is off or the
    /// resource is a weapon. Cash is credited and the object destroyed only for objects carrying
    /// ItemData with a non-negative value.
    /// </summary>
    public void Sell (GameObject sellObject, bool playSound = true)
    {
        bool wasAnItemData = false;
        int value = 0;
        ItemData itemData = sellObject.GetComponent<ItemData>();
        if (itemData)
        {
            wasAnItemData = true;
            value = GetObjectSaleValue(sellObject);
        }
        Resource rs = sellObject.GetComponent<Resource>();
        if (rs)
        {
            //It's important that Mark happen along with item destruction, so that we keep track of how many weapons were sold.
            Progression.getInstance().markWeaponSold(rs.type, 1, playSound);
            if (playSound && !Resource.isWeapon(rs.type)) {
                PlaySoundViaUI(Resources.Load<AudioClip>("SFX/ItemSell"));
            }
        } else if (playSound) {
            PlaySoundViaUI(Resources.Load<AudioClip>("SFX/ItemSell"));
        }

        BoxContainer bc = sellObject.GetComponent<BoxContainer>();
        if (bc)
        {
            //It's important that Mark happen along with item destruction, so that we keep track of how many weapons were sold.
            Progression.getInstance().markWeaponSold(bc.resourceType, bc.resourceQuantity, playSound);
        }
        if (wasAnItemData && value >= 0) {
            //clear the inventory locked status on the item
            try
            {
                GameManager gm = GameManager.getInstance();
                // checked makes an overflowing total throw before the assignment and Destroy run,
                // so cash and the object stay unchanged and an alert is shown instead.
                gm.cash = checked((ulong)gm.cash + (ulong)value);

                bool wasInInventory = false;
                int inventoryItemID = 0;
                //decrement the placed var on the inventory item
                if (itemData.inventoryInformation != null)
                {
                    wasInInventory = true;
                    // The inventory type is saved before Destroy so that the button's placed count
                    // can be lowered afterwards.
                    inventoryItemID = itemData.inventoryInformation.type;
                }
                Destroy(sellObject);

                if (wasInInventory)
                {
                    InventoryItemButton iib = InventoryWindow.GetInstance().getButtonForItem(inventoryItemID);
                    if (iib != null)
                    {
                        iib.placed--;
                    }
                }
            }
            catch (System.OverflowException)
            {
                UIManager.instance.popupAlert("Can't sell that -- it's too valuable for the sale proceeds to fit in your bank.");
            }                
        }
    }

    /// <summary>
    /// Boxes are valued by their contents, items with a resource type by that resource's value, and
    /// anything else by machineValue, which is 70% of the purchase cost; objects without ItemData
    /// are worth 0.
    /// </summary>
    public static int GetObjectSaleValue(GameObject sellObject) {
        ItemData data = sellObject.GetComponent<ItemData>();
        if (data) {
            int value = 0;
            BoxContainer bc = sellObject.GetComponent<BoxContainer>();
            if (bc)
            {
                value = bc.getValue();
            }
            else if (data.resourceType != Resource.ResourceType.NotAResource) {
                value = Resource.getResourceValue(data.resourceType);
            } else {
                value = data.machineValue;
            }
            return value;
        }
        return 0;
    }

    /// <summary>
    /// Tells us that resources were sold.  Can also be used for boxes full of resources.
    /// </summary>
    /// <param name="resourceType"></param>
    /// <param name="quantity"></param>
    /// <param name="playSound"></param>
    public void SellResource(Resource.ResourceType resourceType, int quantity, bool playSound)
    {
        Progression pg = Progression.getInstance();
        int value = 0;
        // The total is the unit value times the quantity in int: a value of 5 and a quantity of 12
        // add 60 to cash. Nothing is destroyed here, and playSound is only passed on to
        // markWeaponSold.
        value = Resource.getResourceValue(resourceType) * quantity;
        //It's important that Mark happen along with item destruction, so that we keep track of how many weapons were sold.
        pg.markWeaponSold(resourceType, quantity, playSound);
        GameManager gm = GameManager.getInstance();
        gm.cash = (ulong)gm.cash + (ulong)value;
    }

    /// <summary>
    /// Screen-space marquee for drag selling, found by name in Start and resized in Update.
    /// </summary>
    Image marqueeSell;

    bool sellModeJustPressedQuickSwap = false;

    /// <summary>
    /// Screen pixel position of the last left press in sell mode; it is kept between drags.
    /// </summary>
    Vector2 sellDragStartScreenCoord;
    /// <summary>
    /// new hides the inherited Component.camera member; this field is assigned in Start and used to
    /// convert the sell rectangle.
    /// </summary>
    new Camera camera;
    /// <summary>
    /// Set by a multi-touch gesture and cleared on the next left release; while it is set, releases
    /// neither buy nor sell, and sell presses are not recorded.
    /// </summary>
    public bool cancelPlacementThisMouseUp = false;

    /// <summary>
    /// Unscaled time of the last failed purchase, so the red flash fades regardless of
    /// Time.timeScale.
    /// </summary>
    float timeOfLastBuyFailure;
}
