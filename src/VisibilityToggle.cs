using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panels that hide one another when one is shown. The registry is static and shared by all
/// instances.
/// </summary>
public class VisibilityToggle : MonoBehaviour
{
    private static List<VisibilityToggle> allVisibilityToggles;

	void Start()
	{
        if (allVisibilityToggles == null)
        {
            allVisibilityToggles = new List<VisibilityToggle>();
        }

        // A toggle joins only once its Start has run. Destroyed toggles stay listed, which is why
        // HideAlmostAll skips null entries.
        allVisibilityToggles.Add(this);
	}

	// Update is called once per frame
	void Update()
	{
	}

    public void ToggleVis()
    {
        gameObject.SetActive(!gameObject.active);

        //if the element is getting toggled on, hide all the others
        if (gameObject.activeSelf)
        {
            HideAlmostAll(this);
        }

        // After every toggle, the language panel and build number follow the options panel's
        // visibility.
        UIManager.instance.languagePanel.SetVisible(UIManager.instance.optionsPanel.activeSelf);
        UIManager.instance.buildNumber.SetActive(UIManager.instance.optionsPanel.activeSelf);
    }

    //hides all the visibility toggles, optionally skipping one if it is provided
    public static void HideAlmostAll(VisibilityToggle skip)
    {
        if (allVisibilityToggles == null)
        {
            return;
        }

        foreach (var toggle in allVisibilityToggles)
        {
            if (toggle != skip && toggle != null)
            {
                toggle.gameObject.SetActive(false);
            }
        }
    }

    //hides all the visibility toggles
    public void HideAll()
    {
        HideAlmostAll(null);
    }
}
