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
		// Only waits 15 seconds per pass and posts nothing.
		while(true) // infinite
		{
			yield return new WaitForSeconds(15);
		}
	}
}
