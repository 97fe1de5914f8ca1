/*
 * Rebuilds the promotion offer text every frame. It fills in the National Spirit that promotion
 * would credit and, when a next prestige object name comes back non-empty, appends a sentence
 * naming it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PromotePanel : MonoBehaviour {

	public Text promoteTextObject;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		string promoteText = S._("Comrade, the Politburo is envious of your <b>overwhelming capitalistic success</b>!\n\n" +
			"They wish to take over operations of this factory so you can try a new challenge.  If you accept, they will allow you to start a new factory and you will gain " +
			"<color=#79cb1cFF>{0} National Spirit</color>.  Plus, they won't send you to the gulag.\n\n", NationalSpirit.SpiritToCreditForThisPrestige().ToString());

		// GetNameOfNextPrestigeObject returns an empty name after the last entry in the unlock
		// table, and in that case no unlock sentence is added.
		string nextPrestigeObject = S._(Progression.getInstance().GetNameOfNextPrestigeObject());
		if (nextPrestigeObject != string.Empty) {
			promoteText += S._("You will also gain access to the <color=#79cb1cFF>{0}</color>.", nextPrestigeObject);
		}

		promoteTextObject.text = promoteText;
	}
}
