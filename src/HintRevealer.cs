/*
 * Steps through children named Hint1, Hint2 and so on. Each RevealNextHint call activates the next
 * one and hides the Next Hint Button once no further hint exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class HintRevealer : MonoBehaviour
{
	int currentHint;

	// Use this for initialization
	void Start () {
        // Hint1 counts as shown from the start, so the first call reveals Hint2.
        currentHint = 1;
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void RevealNextHint()
    {
        currentHint++;

        var hintObj = transform.Find("Hint" + currentHint);
        if( hintObj != null )
        {
            hintObj.gameObject.SetActive(true);
        }

        var nextHintObj = transform.Find("Hint" + ( currentHint + 1 ));
        if( nextHintObj == null )
        {
            var nextHintButton = transform.Find("Next Hint Button").gameObject;
            nextHintButton.SetActive(false);
        }
    }



}
