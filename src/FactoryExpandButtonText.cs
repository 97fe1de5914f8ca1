/*
 * Writes a localized expansion prompt showing expandCost into the first child Text; Start
 * registers for retranslation, then translates once.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactoryExpandButtonText : TextLocalizer {

	public int expandCost;

	// Use this for initialization
	void Start () {
		RegisterForRetranslate ();
		RequestTranslate ();
	}

	public override void RequestTranslate() {
		Text theText = transform.GetComponentInChildren<Text> ();
		
		// The "n0" format adds group separators and no decimals, e.g. 12500 gives "12,500" in an
		// English culture.
		theText.text = S._ ("Expand Factory?\nCost: {0} b", string.Format ("{0:n0}", expandCost));
	}

}
