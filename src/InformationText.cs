/*
 * Rebuilds a status line every frame. It shows the name or tooltip of whatever is under the mouse,
 * plus its sale value in sell mode. Then come the current cash and, after the first promotion,
 * national spirit and weapon values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InformationText : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	    var textStr = String.Empty;
	    var sellValueShown = false;

        var mouseWorldPoint = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // A zero-length 2D raycast at the mouse's world point returns the collider that contains
        // that point.
        var hit = Physics2D.Raycast(mouseWorldPoint, Vector2.zero);
        if( hit.collider != null ){

            var resource = hit.collider.GetComponent<Resource>();
            if( resource ){
                textStr = Resource.getResourceDisplayName(resource.type, true);
            }

            // A BoxContainer tooltip replaces the resource name when the object has both.
            var container = hit.collider.GetComponent<BoxContainer>();
            if( container ){
                textStr = container.getTooltip();
            }

            if( CursorPlacement.getInstance().sellMode )
            {

                var itemData = hit.collider.GetComponent<ItemData>();
                if ( itemData )
                {
                    textStr = textStr + " (" + S._("sell: {0} b", String.Format("{0:n0}", CursorPlacement.GetObjectSaleValue( hit.collider.gameObject) ) ) + ")";
                    sellValueShown = true;
                }
            }

        }

        // The spaces separate the hover text from the cash; {0:n0} adds group separators, so
        // 1234567 shows as 1,234,567 in an English culture.
        textStr += "     ";

        textStr += String.Format("{0:n0}", GameManager.getInstance().cash);
        textStr += " b";

        // The second line is left out while a sell value is shown.
        if( Progression.getInstance().timesPromoted > 0 && !sellValueShown )
        {
            textStr += "\n" + S._("{0} nat'l spirit // wpn values: {1}", String.Format("{0:n0}", NationalSpirit.GetInstance().nationalSpirit), Progression.getInstance().AgeBoostsToString() );
        }

        Text t = GetComponent<Text>();
        t.text = textStr;
	}
}
