/*
 * Draws a software cursor: it hides the system pointer, moves a UI Image to the mouse position
 * each frame and picks the Image's sprite from the flags that CursorPlacement recomputes every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorOnTop : MonoBehaviour
{

    Sprite normalCursor;
    Sprite sellCursor;
    Sprite canPickupCursor;
    Sprite isPickingupCursor;
    Image cursorImage;

    static CursorOnTop instance;
    void Start()
    {
        instance = this;
        // The system pointer is hidden because the Image stands in for it.
        Cursor.visible = false;
        normalCursor = Resources.Load<Sprite>("Cursors/NormalCursor");
        sellCursor = Resources.Load<Sprite>("Cursors/SellCursor");
        isPickingupCursor = Resources.Load<Sprite>("Cursors/HoldCursor");
        canPickupCursor = Resources.Load<Sprite>("Cursors/GrabCursor");

        cursorImage = GetComponent<Image>();
        // On mobile the whole object is deactivated, so Update never runs there.
        if (Application.isMobilePlatform)
        {
            this.gameObject.SetActive(false);
        }
    }


    // Update is called once per frame
    void Update()
    {
        transform.position = Input.mousePosition;
        // With two or more touches the image is made transparent rather than disabled, so it shows
        // again as soon as the extra fingers lift.
        if (Input.touchCount > 1)
        {
            cursorImage.color = Color.clear;
        }
        else
        {
            cursorImage.color = Color.white;
        }

        // Sell mode wins over holding an object, which wins over hovering a movable one; otherwise
        // the normal sprite shows.
        if (CursorPlacement.getInstance().sellMode)
        {
            cursorImage.sprite = sellCursor;
        }
        else
        {
            if (CursorPlacement.getInstance().currentlyMovingObject)
            {
                cursorImage.sprite = isPickingupCursor;
            }
            else
            {

                if (CursorPlacement.getInstance().canMoveAnObject)
                {
                    cursorImage.sprite = canPickupCursor;
                }
                else
                {
                    cursorImage.sprite = normalCursor;
                }
            }
        }
    }


    public static CursorOnTop getInstance()
    {
        return instance;
    }
}
