using UnityEngine;
using UnityEngine.UI;

/*
 * This script is used to label exactly which build is being played
 */

[ExecuteInEditMode]
public class BuildNumber : MonoBehaviour {
	public int buildcount;
    public string versionMajorMinorFix;
    public string version;
	// Use this for initialization
	void Start () {
		UpdateTextOnOptions();
	}

	/// <summary>
	/// Public so it can be rerun to refresh the mod count; ExecuteInEditMode also runs it in the
	/// editor.
	/// </summary>
	public void UpdateTextOnOptions(){
		Text buildText = GetComponent<Text>();
		buildText.text = "Version: " + version + "  Resource Mods loaded: " + Resource.modsLoaded;
	}
}
