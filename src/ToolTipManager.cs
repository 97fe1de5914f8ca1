using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a single shared panel, the child named "Tooltip", while the mouse is over a 2D collider
/// that carries a ToolTip.
/// </summary>
public class ToolTipManager : MonoBehaviour
{
    private GameObject toolTip;
    private Text toolTipText;
    private Camera gameCamera;

    // note: static, place holder or for step up to "many" tool tips
    private static ToolTipManager instance;

    // Use this for initialization
    void Start ()
    {
        instance = this; //note: static, place holder or for step up to "many" tool tips
        toolTip = transform.FindChild("Tooltip").gameObject;
        toolTip.SetActive(false);

        toolTipText = toolTip.GetComponentInChildren<Text>();
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (gameCamera == null)
            gameCamera = FindObjectOfType(typeof(Camera)) as Camera;

        bool isOverAToolTip = false;
        Vector3 pos = gameCamera.ScreenToWorldPoint(Input.mousePosition);
        // A zero-direction ray hits only colliders at the point itself.
        RaycastHit2D hit = Physics2D.Raycast (Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
        if (hit.collider != null)
        {      
            GameObject gameObjectClicked = hit.collider.gameObject;
            ToolTip toolTipForThisObj = gameObjectClicked.GetComponent<ToolTip>();

            if (toolTipForThisObj)
            {
                isOverAToolTip = true;
                toolTipText.text = toolTipForThisObj.getText();
            }
        }

        //Turn on or off tooltip panel if not already the same
        if (toolTip.activeSelf != isOverAToolTip)
        {
            toolTip.SetActive(isOverAToolTip);
        }
    }

    /// <summary>
    /// An empty string hides the panel; anything else shows it. Update recomputes visibility every
    /// frame, so this state lasts only until the next frame.
    /// </summary>
    public void SetToolTip (string toolTipString)
    {
        if (toolTipString == string.Empty)
        {
            toolTip.SetActive(false);
        }
        else
        {
        toolTip.SetActive(true);
        toolTipText.text = toolTipString;
        }
    }

    /// <summary>
    /// The last ToolTipManager to run Start. Null before any has started.
    /// </summary>
    public static ToolTipManager getInstance()
    {
        return instance;
    }
}
