using UnityEngine;

public class ToggleFullScreen : MonoBehaviour
{	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
 
	/// <summary>
	/// Fullscreen is entered at the current screen resolution. The cursor is hidden after either
	/// switch.
	/// </summary>
	public void toggleFullScreen()
	{
		if(!Screen.fullScreen)
		{
			Resolution r = Screen.currentResolution;
			Screen.SetResolution(r.width, Screen.currentResolution.height, true);
		} //if
		else
			Screen.fullScreen = false;

		Cursor.visible = false;
	} //toggleFullScreen
}
