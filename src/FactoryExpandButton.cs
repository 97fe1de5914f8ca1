/*
 * Sends a click to FloorGenerator.instance.AttemptPurchase with this button's x, y.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactoryExpandButton : MonoBehaviour {

	public int x;
	public int y;

	public void ClickExpand() {
		FloorGenerator.instance.AttemptPurchase (x, y);
	}

}
