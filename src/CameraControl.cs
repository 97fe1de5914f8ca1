using UnityEngine;

using UnityEngine.EventSystems; // Required when using Event data.

using SimpleJSON;

public class CameraControl : MonoBehaviour {
    /// <summary>
    /// Multiplier on the final pan step, applied to every input source.
    /// </summary>
    public  const float panSpeed = 3.0f;

    public const float cameraPinchZoomSpeed = .01f; //adjust as needed
    public const float cameraTouchPanSpeed = 50f;
    public const float cameraMousePanSpeed = -0.015f;

    /// <summary>
    /// A single-finger drag farther than this from its start point cancels the placement on
    /// release.
    /// </summary>
    private const float pixelDistanceToConsiderAPan = 20f;
    
    private Camera camera;

    public bool touchPanDown;
    public bool mousePanDown;

    public static CameraControl instance;

    /// <summary>
    /// Sentinel meaning no pan start is recorded; compared by value against
    /// touchPositionOnPanStart.
    /// </summary>
    private Vector2 unsetPosition;

    Vector2 touchPositionOnPanStart;

    // Use this for initialization
    void Start () {
        unsetPosition = touchPositionOnPanStart = new Vector2(-999f, -999f);
        camera = GetComponent<Camera>();

        instance = this;
	}

    public Camera getCamera() {
        return camera;
    }

    void Update() {
        // Mouse wheel zoom
		if (Input.mouseScrollDelta.y != 0 && !EventSystem.current.IsPointerOverGameObject()) {
            // Scroll zoom is proportional to current size: one wheel notch at size 6 changes it by
            // 0.4.
            float dist = Input.mouseScrollDelta.y / 15.0f * camera.orthographicSize;
            float newDist = camera.orthographicSize - dist;
            // Sizes outside 0.2 to 10 are rejected outright, not clamped, so a step that would
            // overshoot does nothing.
            if (newDist > 0.2f && newDist < 10f) {
			    camera.orthographicSize = newDist;
            }
            Progression.getInstance().hasZoomed = true;
		}

        if (Input.GetKeyDown(KeyCode.Home)) {
            camera.transform.position = new Vector3(19.0f, 17.0f, camera.transform.position.z);
        }

        // The wheel zoom and Home reset above still work while a modal page is open; everything
        // below does not.
        if (UIManager.instance.IsModalPageShown()) {
            return;
        }

        // Zoom in or out
		if(Input.GetAxis("Zoom In") == 1) {
            // Each key frame changes size by a twenty-fifth of itself, so zoom speed feels
            // constant at any level.
            float dist = camera.orthographicSize / 25.0f;
            float newDist = camera.orthographicSize - dist;
            if (newDist > 0.2f && newDist < 10f) {
			    camera.orthographicSize = newDist;
            }
            Progression.getInstance().hasZoomed = true;
		} else if (Input.GetAxis("Zoom Out") == 1) {
			float dist = camera.orthographicSize / 25.0f;
            float newDist = camera.orthographicSize + dist;
            if (newDist > 0.2f && newDist < 10f) {
			    camera.orthographicSize = newDist;
			}
            Progression.getInstance().hasZoomed = true;
		}

        // If there are two touches on the device...
		if (Input.touchCount == 2 && !ShopItem.currentlyDraggingNewObjectOntoField) {
			// Store both touches.
			Touch touchZero = Input.GetTouch (0);
			Touch touchOne = Input.GetTouch (1);

			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

			// Find the difference in the distances between each frame.
            float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

            // Set the zoom level.
            float newDist = camera.orthographicSize + deltaMagnitudeDiff * cameraPinchZoomSpeed;
            if (newDist > 0.2f && newDist < 10f) {
			    camera.orthographicSize = newDist;
            }



            Progression.getInstance().hasZoomed = true;

            // A pinch drops whatever object the cursor was holding.
            CursorPlacement.getInstance().dropObject();
		}

        // Pan only if button is pressed.
        Vector2 cameraOffset = Vector2.zero;
        if (Input.GetAxis("Pan Left") == 1 || Input.GetKey(KeyCode.LeftArrow)) {
            cameraOffset += Vector2.right * -1f;
        }
        if (Input.GetAxis("Pan Right") == 1 || Input.GetKey(KeyCode.RightArrow)) {
            cameraOffset += Vector2.right;
        }
        if (Input.GetAxis("Pan Up") == 1 || Input.GetKey(KeyCode.UpArrow)) {
            cameraOffset += Vector2.up;
        }
        if (Input.GetAxis("Pan Down") == 1 || Input.GetKey(KeyCode.DownArrow)) {
            cameraOffset += Vector2.up * -1f;
        }

        // Scale based on zoom level and frame rate.
        cameraOffset *= camera.orthographicSize * 1.3f * Time.unscaledDeltaTime * 60;

        // Pan the camera by dragging a single finger.
        if (touchPanDown) {

            if (Input.touchCount != 1) {
                touchPanDown = false;
                touchPositionOnPanStart = unsetPosition;
            } else {
                Touch touchOne = Input.GetTouch(0);

                Vector2 bottomLeft = camera.ScreenToWorldPoint(touchOne.position);
                Vector2 topRight = camera.ScreenToWorldPoint(touchOne.position + touchOne.deltaPosition);

                // Replaces any key offset, so a finger drag overrides arrow keys this frame.
                cameraOffset = (bottomLeft - topRight);
                cameraOffset *= CameraControl.cameraTouchPanSpeed * Time.unscaledDeltaTime * 45;


                // If the pan offset hasn't been set, then set it.
                if (touchPositionOnPanStart == unsetPosition) {
                    touchPositionOnPanStart = touchOne.position;
                    CursorPlacement.getInstance().setPreviewGhostVisibility(false);
                }

                // If the touch has been dragged at least 20 pixels, then we consider it a pan, not a placement.
                if ((touchPositionOnPanStart - touchOne.position).magnitude > pixelDistanceToConsiderAPan) {
                    CursorPlacement.getInstance().cancelPlacementThisMouseUp = true;
                }
            }
            
        }

        // Pan the camera by dragging with the right mouse button.
        if (mousePanDown) {

            // Unset state if the mouse is up.
            if (!Input.GetMouseButton(1)) {
                mousePanDown = false;
                touchPositionOnPanStart = unsetPosition;
            } else {
                // If the pan offset hasn't been set, then set it.
                if (touchPositionOnPanStart == unsetPosition) {
                    // The first mouse-pan frame only records the anchor and does not move the
                    // camera.
                    touchPositionOnPanStart =  Input.mousePosition;
                } else {
                    Vector2 bottomLeft = touchPositionOnPanStart;
                    Vector2 topRight =  Input.mousePosition;

                    // Offset grows with the distance from the press point, so holding still away
                    // from it keeps panning; the negative speed flips direction.
                    cameraOffset = (bottomLeft - topRight);
                    cameraOffset *= CameraControl.cameraMousePanSpeed;
                }
            }
            
            

        }
        

        if (cameraOffset != Vector2.zero) {

            // Modify the position by the pan speed over 1 second.
            Vector3 finalPan = new Vector3(cameraOffset.x * Time.fixedDeltaTime * panSpeed, cameraOffset.y * Time.fixedDeltaTime * panSpeed, 0f);
            
            camera.transform.position += finalPan;
            Progression.getInstance().hasPanned = true;
        }
        
        
    }
}
