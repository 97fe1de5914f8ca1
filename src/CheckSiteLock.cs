/*
 * Hands a main domain and a list of allowed domains to SiteLock.Create once, when the component
 * starts.
 */
using UnityEngine;

public class CheckSiteLock : MonoBehaviour {

	void Start () {
		string mainDomain = "http://game-site.example";
		string[] allowedDomains = {"chat.kongregate.com", "game-site.example", "sister-game.example", "studio.example", "dev-site.example"};
		
		SiteLock.Create(mainDomain, allowedDomains);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
