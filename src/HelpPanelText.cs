/*
 * Builds the localized help text, with headings, controls, notes and the credits, and shows it in
 * the Text component on this object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HelpPanelText : TextLocalizer
{
	// Use this for initialization
	void Start () {
        RegisterForRetranslate();
        RequestTranslate();
	}

    /// <summary>
    /// Rebuilds the whole string from scratch on each call, so repeated calls replace the text
    /// rather than append to it.
    /// </summary>
    override public void RequestTranslate()
    {
        string text = String.Empty;
        text += "<b><size=24>" + S._("How To Play") + "</size></b>\n\n";
        text += S._("Shove stuff into machines to make more stuff, comrade!  Eventually make weapons and sell those for great glory of recently-embracing-capitalism motherland!") + "\n\n";
        text += "<b><size=24>" + S._("Help") + "</size></b>\n\n";
        // Keyboard and mouse instructions are left out on mobile platforms.
        if (Application.isMobilePlatform)
        {
        }else{
            text += S._("Press R to Rotate Object when placing it.") + "\n";
            text += S._("W,A,S,D or Arrow Keys = Pan view") + "\n";
            text += S._("Mouse wheel or Q,E = Zoom") + "\n";
            text += S._("B = Toggle Buy Mode") + "\n";
            text += S._("Z or C = Toggle Sell Mode (when on main screen)") + "\n";
            text += S._("ESC = Exit out of modes / return to main screen") + "\n";
            text += S._("Home = Re-center view") + "\n\n";
            text += S._("Most keys can be remapped (for instance for AZERTY keyboards).  When starting the game via AESU, check 'File > Show Resolution Options on Launch' then launch the game.  On the input tab, you will be able to adjust the keys.") + "\n\n";
        }
        text += S._("Move an object around the factory manually by dragging it.") + "\n\n";
        text += S._("A single click in sell mode will sell the item / machine you click on.  A drag in sell mode does a marquee sell, which only sells items inside the marquee.") + "\n\n";

        text += "<b><size=24>" + S._("YouTube / Twitch.tv") + "</size></b>\n\n";
        text += S._("You may post monetized videos of this game to YouTube / Twitch.tv.\n\n");

        text += "<b><size=24>" + S._("Credits") + "</size></b>\n\n";
        // Credits come from a Resources text asset named Credits and are added untranslated.
        var creditsText = Resources.Load<TextAsset>("Credits");
        text += creditsText.text;

        Text t = GetComponent<Text> ();
        t.text = text;

        // Scrolls the parent ScrollRect to the top, since 1 is the top in normalized vertical
        // position; the text object must have a parent that carries a ScrollRect.
        var scrollRect = gameObject.transform.parent.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1;

    }

}
