using UnityEngine;

public class ComradeCashPackClick : MonoBehaviour {

	/// <summary>
	/// The parent name must be "Size" followed by digits, e.g. "Size500" gives 500; other names
	/// make int.Parse throw.
	/// </summary>
	public void PackClicked() {
        string amountSubString = transform.parent.name.Substring(4); // Chop off the "Size" bit of the string to just get amount in string format.
        int amount = int.Parse(amountSubString);

        GameManager.getInstance().buySystem.InitializeBuy(amount);
    }
}
