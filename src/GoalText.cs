/*
 * Shows the current goal and briefly enlarges the label whenever its text changes, hiding it while
 * the level-up panel is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoalText : MonoBehaviour
{
	const float PULSE_DURATION = 0.5f;
	const float MAX_SCALE = 2.0f;
	float beginPulse;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		Text me = GetComponent<Text> ();
		if (LevelUpPanel.getInstance ().gameObject.activeSelf) {
			// Clearing the text makes the goal differ when the panel closes, so it pulses again.
			me.text = string.Empty;
			return;
		}
		string desiredText = S._("Goal: {0}", Progression.getInstance ().goal);
		if (me.text != desiredText) {
			me.text = desiredText;
			beginPulse = Time.realtimeSinceStartup;
		}
		if (Time.realtimeSinceStartup < beginPulse + PULSE_DURATION) {
			float percentThroughPulse = (Time.realtimeSinceStartup - beginPulse) / PULSE_DURATION;
			float growth = 1f - percentThroughPulse;
			// Scale falls linearly from 3 to 1; at 0.25 s, growth is 0.5 and scale is 2.
			transform.localScale = new Vector3 (MAX_SCALE * growth + 1f, MAX_SCALE * growth + 1f, MAX_SCALE * growth + 1f);
		} else {
			transform.localScale = new Vector3 (1f, 1f, 1f);
		}
	}
}
