/*
 * Opens the blueprint page in the default browser, passing user ID, locale plus .utf8 and auth
 * token in the query, then pops an alert pointing to it.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class BlueprintsLauncher : MonoBehaviour
{
    public void LaunchBrowser()
    {
        Application.OpenURL(GameManager.getInstance().webAPI + "blueprintTop.php?userID=" + GameManager.getInstance().userID + "&locale=" + S.GetLocale() + ".utf8" +
            "&authToken=" + GameManager.getInstance().authToken);
        UIManager.instance.popupAlert(S._("A new window has been popped up in your default web browser, please alt-tab and check it if it did not automatically display."));
    }
}
