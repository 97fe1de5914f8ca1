/*
 * Lets a keyboard key or an input axis trigger this object's Button click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HotbarButton : MonoBehaviour {

    public KeyCode Hotkey = KeyCode.Alpha1;

    public string axis;

    private Button button;

    /// <summary>
    /// Starts true, and OnEnable sets it true again, so an axis already fully held when the button
    /// appears must be released before it can click.
    /// </summary>
    private bool pressedAndWaitingForReleased = true;

	// Use this for initialization
	void Start () {
        button = GetComponent<Button>();
	}


    void OnEnable()
    {
        pressedAndWaitingForReleased = true;
    }

	// Update is called once per frame
	void LateUpdate () {
	    if( !gameObject.active )
        {
            return;
        }

        // An axis name takes priority over the key, and KeyCode.Alpha1, the default, means no key
        // is bound.
        if( axis != String.Empty )
        {
            // The axis must read exactly 1 to click, and any other value rearms it.
            if( !pressedAndWaitingForReleased && Input.GetAxis( axis ) == 1f )
            {
                button.onClick.Invoke();
                pressedAndWaitingForReleased = true;
            }else if( Input.GetAxis( axis ) != 1f )
            {
                pressedAndWaitingForReleased = false;
            }

        }
        else if( Hotkey != KeyCode.Alpha1 )
        {
            if( Input.GetKeyDown( Hotkey ) )
            {
                return;
            }

            // The click fires on key release, not on press.
            if( Input.GetKeyUp( Hotkey ) )
            {
                button.onClick.Invoke();
            }
        }



	}
}
