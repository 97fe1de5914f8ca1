/*
 * Exposes one public handler per language, each passing a fixed locale code such as "ja_JP" to
 * S.SetLocale, plus SetVisible, which shows or hides this button's whole GameObject.
 */
using UnityEngine;

public class LanguageButton : MonoBehaviour
{
    public LanguageButton()
    {
    }

    public void SetLanguageEnglish()
    {
        S.SetLocale("en_US");
    }

    public void SetLanguageJapanese()
    {
        S.SetLocale("ja_JP");
    }

    public void SetLanguageRussian()
    {
        S.SetLocale("ru_RU");
    }

    public void SetLanguageSpanish()
    {
        S.SetLocale("es_ES");
    }

    public void SetLanguageFrench()
    {
        S.SetLocale("fr_FR");
    }

    public void SetLanguageItalian()
    {
        S.SetLocale("it_IT");
    }

    public void SetLanguageGerman()
    {
        S.SetLocale("de_DE");
    }

    /// <summary>
    /// Deactivating the GameObject also hides its children and stops any coroutines running on it.
    /// </summary>
    public void SetVisible(bool visibility)
    {
        gameObject.SetActive(visibility);
    }
}
