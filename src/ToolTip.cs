using UnityEngine;

public class ToolTip : MonoBehaviour {

    // Use this for initialization
    void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    /// <summary>
    /// Base tooltip text. ToolTipManager shows it while the pointer is over this object's 2D
    /// collider.
    /// </summary>
    public virtual string getText()
    {
        return "DEFAULT";
    }

    void OnMouseEnter()
    {       
    }

    void OnMouseOver()
    {
    }
    
    void OnMouseExit()
    {
    }
}
