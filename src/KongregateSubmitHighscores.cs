using UnityEngine;
using System.Collections;

public class KongregateSubmitHighscores : MonoBehaviour {

	// Use this for initialization
	void Start () {
		StartCoroutine(postCash());
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	IEnumerator postCash()
	{
		// Submits the player's cash every 15 seconds; cash above int.MaxValue is sent as int.MaxValue.
		while(true) // infinite
		{
			yield return new WaitForSeconds(15);
			KongregateAPI.Submit("cash", (int)System.Math.Min((ulong)GameManager.getInstance().cash, int.MaxValue));
		}
	}
}
