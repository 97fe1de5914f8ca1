/*
 * Provides static gettext-style lookups over a single NGettext catalog for the "MOI" domain. The
 * catalog is built lazily on the first lookup, using the locale from GetLocale (a saved "Locale"
 * preference or the system language). On Android, the .mo and .po files are first copied out of
 * the APK into the temporary cache so they can be read from a plain directory. SetLocale saves a
 * new choice, rebuilds the catalog (falling back to an empty one if construction throws) and then
 * has TextLocalizer re-fetch registered UI text. Every lookup wrapper catches exceptions and
 * returns the untranslated text instead.
 */
using NGettext;
using NGettext.Plural;
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

class S
{
    public S()
    {

    }
    
    /// <summary>
    /// Shared catalog cache. It is null until the first _Catalog read or SetLocale call, and
    /// SetLocale replaces it wholesale.
    /// </summary>
    static ICatalog __catalog;
    
    /// <summary>
    /// All the translation wrappers go through this accessor. The first read does the Android
    /// extraction and builds the catalog, and later reads return the cached instance.
    /// </summary>
    static ICatalog _Catalog
    {
        get
        {
            if (__catalog != null)
                return __catalog;

            // Default directory for the other platforms, read straight from disk.
            String LocaleDirectory = Application.dataPath + "/StreamingAssets/Locale";
            if (Application.platform == RuntimePlatform.Android)
            {
                // write the po / mo files out to the application data directory
                // Extract file from APK
                String[] localeFiles = {
                                  "Locale/de_DE/LC_MESSAGES/MOI.mo",
                                  "Locale/es_ES/LC_MESSAGES/MOI.mo",
                                  "Locale/fr_FR/LC_MESSAGES/MOI.mo",
                                  "Locale/it_IT/LC_MESSAGES/MOI.mo",
                                  "Locale/ja_JP/LC_MESSAGES/MOI.mo",
                                  "Locale/ru_RU/LC_MESSAGES/MOI.mo",
                                  "Locale/de_DE/LC_MESSAGES/MOI.po",
                                  "Locale/es_ES/LC_MESSAGES/MOI.po",
                                  "Locale/fr_FR/LC_MESSAGES/MOI.po",
                                  "Locale/it_IT/LC_MESSAGES/MOI.po",
                                  "Locale/ja_JP/LC_MESSAGES/MOI.po",
                                  "Locale/ru_RU/LC_MESSAGES/MOI.po"
                              };
                // Cache paths mirror the asset-relative names. For example,
                // "Locale/de_DE/LC_MESSAGES/MOI.mo" is written under temporaryCachePath +
                // "/Locale/de_DE/LC_MESSAGES/", so LocaleDirectory points at the same tree.
                string cachePrefix = Application.temporaryCachePath + "/";
                LocaleDirectory = Application.temporaryCachePath + "/Locale";
                // Files already in the cache from an earlier run are skipped, so each file is
                // extracted at most once per cache.
                foreach (string localeFile in localeFiles)
                {
                    // If file doesn't already exist
                    if (System.IO.File.Exists(cachePrefix + localeFile) == false)
                    {
                        // Attempt extraction using a WWW
                        WWW www = new WWW("jar:file://" + Application.dataPath + "!/assets/" + localeFile);
                        // Spins until the download completes, because the getter must hand back a
                        // ready catalog synchronously.
                        while (!www.isDone)
                        {
                            // Wait
                        }
                        // The first failed file stops the loop, so later files in the list are not
                        // tried. The catalog is still built below from whatever the cache holds.
                        if (string.IsNullOrEmpty(www.error) == false)
                        {
                            Debug.Log("Error unpacking 'jar:file://" + Application.dataPath + "!/assets/" + localeFile + "'");
                            break;
                        }
                        else
                        {
                            Debug.Log("unpacker: " + www.bytes.Length);
                            // Make sure the platform actually has a "storage directory"!
                            string folder = (cachePrefix + localeFile).Replace("MOI.mo", string.Empty).Replace("MOI.po", string.Empty);
                            System.IO.Directory.CreateDirectory(folder);
                            System.IO.File.WriteAllBytes(cachePrefix + localeFile, www.bytes);
                        }
                    }
                }
            }
            // The catalog is built after extraction so Android reads the freshly written files.
            // The assignment must come before OverridePlurals, which reads __catalog.
            __catalog = new Catalog("MOI", LocaleDirectory, GetCulture());
            OverridePlurals(GetCulture());

            return __catalog;
        }
    }

    /// <summary>
    /// A saved preference wins. Otherwise the system language maps to one of seven codes, and any
    /// unlisted language gets "en_US". Results use an underscore, e.g. "ja_JP".
    /// </summary>
    public static string GetLocale()
    {
        if (PlayerPrefs.HasKey("Locale"))
        {
            return PlayerPrefs.GetString("Locale");
        }
       
        switch (Application.systemLanguage)
        {
                //NOTE - all locale codes hardcoded in game!  Be sure to update below if locale changes or new ones are added
            case SystemLanguage.English:
                return "en_US";
            case SystemLanguage.Russian:
                return "ru_RU";
            case SystemLanguage.Japanese:
                return "ja_JP";
            case SystemLanguage.French:
                return "fr_FR";                
            case SystemLanguage.Italian:
                return "it_IT";
            case SystemLanguage.German:
                return "de_DE";
            case SystemLanguage.Spanish:
                return "es_ES";
            default:
                return "en_US";
        }
    }

    /// <summary>
    /// Only Japanese gets a replacement plural rule; other cultures keep the rule the catalog
    /// chose. If __catalog is null or not a Catalog, the assignment throws and the empty catch
    /// discards the error.
    /// </summary>
    public static void OverridePlurals(CultureInfo culture)
    {
        //If plural equation/formula not already supported, create a customn one that is supported
        Catalog catObject = __catalog as Catalog;

        if (culture.TwoLetterISOLanguageName == "ja")
        {
            try
            {
                catObject.PluralRule = new PluralRule(2, FormulaDelegateJapanese);
            }
            catch (Exception)
            {
               
            }
        }
    }

    /// <summary>
    /// Two-form rule: n == 1 gives index 1, and every other n, including 0 and negatives, gives
    /// index 0. For example, n = 3 returns 0, so plural form 0 is used.
    /// </summary>
    static int FormulaDelegateJapanese(long n)
    {
        if (n == 1)
        {
            return 1;           
        }
        else
        {
            return 0; 
        }
    }

    /// <summary>
    /// Turns "fr_FR" into "fr-FR", since CultureInfo names use hyphens. An unrecognised name makes
    /// CreateSpecificCulture throw, and the exception goes to the caller.
    /// </summary>
    public static CultureInfo GetCulture()
    {
        string locale = GetLocale();
        locale = locale.Replace('_', '-');
        return CultureInfo.CreateSpecificCulture(locale);
    }

    /// <summary>
    /// Order matters. The preference is saved first so GetCulture below reads it, and
    /// RetranslateAll runs last so UI text comes from the rebuilt catalog.
    /// </summary>
    public static void SetLocale(String locale)
    {
        PlayerPrefs.SetString("Locale", locale);
        try
        {
            // Same directory choice as the getter, but no extraction happens here. On Android this
            // reads whatever is already in the cache.
            String LocaleDirectory = Application.dataPath + "/StreamingAssets/Locale";
            if (Application.platform == RuntimePlatform.Android)
            {
                LocaleDirectory = Application.temporaryCachePath + "/Locale";
            }
	            __catalog = new Catalog("MOI", LocaleDirectory, GetCulture());
                OverridePlurals(GetCulture());
        }
        catch (Exception)
        {
            Debug.LogWarning("Locale not supported: " + locale + ", falling back to English. ");
		    // A parameterless Catalog holds no translations, so lookups return the source text.
		    __catalog = new Catalog();
        }
        
        TextLocalizer.RetranslateAll();
    }
    
	/// <summary>
	/// All the wrappers follow one pattern: resolve through _Catalog, building it if needed, and on
	/// any exception log it and return the untranslated text. For example, if the culture can't be
	/// created, S._("Buy") returns "Buy".
	/// </summary>
	public static string _(String text)
	{
		string returnString;
	    try
	    {
	        returnString = _Catalog.GetString(text);
	    }
	    catch (Exception e)
	    {
	        Debug.LogWarning("Exception when trying to translate " + text + "  --  " + e.Message);
	        returnString = text;
	    }
	    return returnString;
	}
	
	/// <summary>
	/// The catalog applies args as format arguments, e.g. S._("Buy: {0}", "$3.99"). On failure the
	/// raw text is returned with its placeholders unfilled.
	/// </summary>
	public static string _(String text, params object[] args)
	{
		string returnString;
	    try
	    {
	        returnString = _Catalog.GetString(text, args);
	    }
	    catch (Exception e)
	    {
	        Debug.LogWarning("Exception when trying to translate " + text + "  --  " + e.Message);
	        returnString = text;
	    }
        return returnString;
	}
	/// <summary>
	/// The catalog's plural rule uses n to pick the form. On failure the singular text is returned
	/// whatever n is.
	/// </summary>
	public static string _n(String text, String pluralText, long n)
	{
		string returnString;
	    try
	    {
	        returnString = _Catalog.GetPluralString(text, pluralText, n);
	    }
	    catch (Exception e)
	    {
	        Debug.LogWarning("Exception when trying to translate " + text + "  --  " + e.Message);
	        returnString = text;
	    }
	    return returnString;
	}
	
	/// <summary>
	/// The fallback is the singular text with its placeholders left unformatted.
	/// </summary>
	public static string _n(String text, String pluralText, long n, params object[] args)
	{
		string returnString;
	    try
	    {
	        returnString = _Catalog.GetPluralString(text, pluralText, n, args);
	    }
	    catch (Exception e)
	    {
	        Debug.LogWarning("Exception when trying to translate " + text + "  --  " + e.Message);
	        returnString = text;
	    }
	    return returnString;
	}
	
	/// <summary>
	/// context tells apart identical msgids (msgctxt in .po files). Only text, never context, is
	/// returned on failure.
	/// </summary>
	public static string _p(String context, String text)
	{
		string returnString;
	    try
	    {
	        returnString = _Catalog.GetParticularString(context, text);
	    }
	    catch (Exception e)
	    {
	        Debug.LogWarning("Exception when trying to translate " + text + "  --  " + e.Message);
	        returnString = text;
	    }
	    return returnString;
	}
	
	public static string _p(String context, String text, params object[] args)
	{
		string returnString;
	    try
	    {
	        returnString = _Catalog.GetParticularString(context, text, args);
	    }
	    catch (Exception e)
	    {
	        Debug.LogWarning("Exception when trying to translate " + text + "  --  " + e.Message);
	        returnString = text;
	    }
	    return returnString;
	}
	/// <summary>
	/// Combines a context with plural selection; the fallback is still the singular text.
	/// </summary>
	public static string _pn(String context, String text, String pluralText, long n)
	{
		string returnString;
	    try
	    {
	        returnString = _Catalog.GetParticularPluralString(context, text, pluralText, n);
	    }
	    catch (Exception e)
	    {
	        Debug.LogWarning("Exception when trying to translate " + text + "  --  " + e.Message);
	        returnString = text;
	    }
        return returnString;
	}
	
	public static string _pn(String context, String text, String pluralText, long n, params object[] args)
	{
		string returnString;
	    try
	    {
	        returnString = _Catalog.GetParticularPluralString(context, text, pluralText, n, args);
	    }
	    catch (Exception e)
	    {
	        Debug.LogWarning("Exception when trying to translate " + text + "  --  " + e.Message);
	        returnString = text;
	    }
        return returnString;
    }
  }
