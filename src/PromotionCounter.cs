/*
 * Shows the player's promotion count as a badge, polling every 0.1 s from a coroutine started in
 * Start. The badge is hidden before any promotion. Counts 1 to 9 pick sprite count−1, and from 10
 * on the last sprite is shown together with a "Level" caption. prestigeLevels therefore needs at
 * least 10 sprites.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PromotionCounter : MonoBehaviour {

	public Image prestigeIconDisplay;
	public Text prestigeTextDisplay;
	public Sprite[]	prestigeLevels;

	// Use this for initialization
	void Start () {
		Text counterText = GetComponent<Text>();
		counterText.text = string.Empty;

		StartCoroutine(WatchPromotion());
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	IEnumerator WatchPromotion () {
		while (true) {
			// Unity's object-to-bool test skips the update until a Progression instance exists.
			if (Progression.getInstance()) {
				if (Progression.getInstance().timesPromoted == 0) {
					prestigeTextDisplay.gameObject.SetActive(false);
					prestigeIconDisplay.gameObject.SetActive(false);
				} else {
					prestigeIconDisplay.gameObject.SetActive(true);
					if (Progression.getInstance().timesPromoted < 10) {
						prestigeTextDisplay.gameObject.SetActive(false);
						prestigeIconDisplay.sprite = prestigeLevels[Progression.getInstance().timesPromoted - 1];
					} else {
						prestigeIconDisplay.sprite = prestigeLevels[9];
						prestigeTextDisplay.gameObject.SetActive(true);
					}
					// The caption number is count + 1, so 12 promotions show sprite index 9 and
					// "Level 13". The caption is only visible from 10 promotions on.
					prestigeTextDisplay.text = S._("Level {0}", (Progression.getInstance().timesPromoted + 1));
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
}
