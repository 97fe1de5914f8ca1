/*
 * Start registers for retranslation and calls this class's own RequestTranslate. That method
 * scrolls the parent ScrollRect to the top without setting any text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class TurboUpsellText : TextLocalizer
{
    void Start()
    {
        RegisterForRetranslate();

        RequestTranslate();
    }

    public void RequestTranslate()
    {
        String dollarAmt = "$3.99";
        
        Text uiText = GetComponent<Text>();
        
        UnityEngine.UI.ScrollRect scrollRect = gameObject.transform.parent.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1.0f;
    }
}
