using UnityEngine.UI;

// BuyStripe: opens a Stripe payment page in the user's default web browser,
// enabling the purchase of gems.

public class BuyStripe : BuySystem {

	public override void InitializeBuy (int packID){

		// The locale gets a .utf8 suffix and the pack is sent as MOI- plus its ID, so 3 becomes
		// MOI-3.
		UnityEngine.Application.OpenURL (GameManager.getInstance().webAPI + "buyWithStripe.php?userID=" + GameManager.getInstance().userID + "&locale=" + S.GetLocale() + ".utf8&authToken=" + GameManager.getInstance().authToken + "&packName=MOI-" + packID);

		UIManager.instance.popupAlert( S._("A new window has been popped up in your default web browser, please alt-tab and check it if it did not automatically display.") );
		return;
	}
}
