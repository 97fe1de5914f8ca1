/*
 * Shows and hides main-menu buttons, children of this object looked up by name, according to
 * Progression state. Start registers the static instance and hides the buttons that are locked at
 * the start. The Update methods can later reveal Turbo and Shop as progress allows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuButtonToggler : MonoBehaviour
{
    public static MainMenuButtonToggler instance;

    void Start()
    {
        instance = this;
        HideInitiallyLockedMainMenuButtons();
    }

    void Update()
    {
        
    }

    public void HideInitiallyLockedMainMenuButtons()
    {
        HideMenuButton("MenuButton List");
        HideMenuButton("MenuButton Buy");
        HideMenuButton("MenuButton Sell");
        HideMenuButton("MenuButton Promote");
        // The shop starts visible only for a player who has been promoted at least once.
        if (Progression.getInstance().timesPromoted < 1)
        {
            HideMenuButton("MenuButton Shop");
        }
        HideMenuButton("MenuButton Hint");
        UpdateTurboVisibilityDependingOnProgression();
    }

    public void UpdateTurboVisibilityDependingOnProgression()
    {
        // Turbo shows once the player is promoted or at progression level 6 or higher. At level 5
        // with no promotion it is hidden.
        if ((Progression.getInstance().timesPromoted > 0) ||
            (Progression.getInstance().progressionLevel >= 6))
        {
            // turbo has been purchased already or they can purchase it now
            ShowMenuButton("MenuButton Turbo");
        }
        else
        {
            HideMenuButton("MenuButton Turbo");
        }
    }

    public void UpdateShopVisibilityDependingOnProgression()
    {
        // This method only ever shows the shop button and never hides it when the condition is
        // false.
        if (IsShopVisible())
        {
            ShowMenuButton("MenuButton Shop");
        }
    }

    public static bool IsShopVisible()
    {
        // Both the Progression and PleaseImLiterallyStarving instances must exist when this is
        // called.
        return ((Progression.getInstance().timesPromoted > 0) ||
            PleaseImLiterallyStarving.instance.hasPurchasedTurbo);
    }

    private GameObject GetMyButton(string buttonName)
    {
        // Transform.Find reads the name as a path from this transform, so a plain name finds only
        // a direct child. A missing button yields null, and the callers log a warning.
        Transform t = gameObject.transform.Find(buttonName);
        if (t)
        {
            return t.gameObject;
        }
        else
        {
            return null;
        }
    }

    public void ShowMenuButton(string buttonName)
    {
        GameObject tBtn = GetMyButton(buttonName);
        if (tBtn)
        {
            tBtn.SetActive(true);
        }
        else
        {
            Debug.LogWarning("Could not enable button: " + buttonName);
        }
    }

    public void HideMenuButton(string buttonName)
    {
        GameObject tBtn = GetMyButton(buttonName);
        if (tBtn)
        {
            tBtn.SetActive(false);
        }
        else
        {
            Debug.LogWarning("Could not disable button: " + buttonName);
        }
    }

    public void SetPromoteButtonVisible(bool showPromote)
    {

        GameObject promoteButton = GetMyButton("MenuButton Promote");
        if (promoteButton)
        {
            promoteButton.SetActive(showPromote);
        }
        else
        {
            Debug.LogWarning("Could not find promote button!");
        }
    }
}
