/*
 * Replaces a UI Text's content with its current translation and keeps it updated when the locale
 * changes. Start registers the component in a static list that S.SetLocale walks through
 * RetranslateAll. It also records the msgid in a second static list of known strings. DumpPOText
 * logs that list as .po entries for translators. If msgid is left empty, the Text's authored
 * content becomes the msgid.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TextLocalizer : MonoBehaviour
{
	public string msgid;

	protected class LocStringData
	{
		public string displayString;
		public string comment;
		
		public LocStringData(string displayString, string comment = "")
		{
			this.displayString = displayString;
			this.comment = comment;
		}
	}
	
	/// <summary>
	/// Static, so strings gathered from every instance build up in one list. AllUIStringsContains
	/// filters out duplicates by exact displayString match.
	/// </summary>
	static List<LocStringData> allUIStrings;
	static List<TextLocalizer> allUITexts;

	void Start()
	{
		if (allUIStrings == null)
			allUIStrings = new List<LocStringData>();
		
		if (allUITexts == null)
			allUITexts = new List<TextLocalizer>();
		
		// Capturing the authored text once means later retranslations look up the source string,
		// not the previously translated text.
		if (msgid == string.Empty)
		{
			Text uiText = GetComponent<Text>();
			if (uiText)
			{
				msgid = uiText.text;
			}
		}
		
		//If we register too late we might not catch a SetLocale call that comes before us
		if (!allUITexts.Contains(this))
		{
			allUITexts.Add(this);
		}
		
		if (!AllUIStringsContains(msgid))
		{
			allUIStrings.Add(new LocStringData(msgid));
		}
        RequestTranslate();
	}

    public virtual void RequestTranslate()
    {
        //Replace msgid with translated version if needed.
        Text uiText = GetComponent<Text>();
        if (uiText)
        {
            uiText.text = S._(msgid);
        }
    }
	
	public static void RetranslateAll()
	{
		// Destroyed components compare equal to null in Unity and are skipped, but they stay in
		// the list.
		foreach (TextLocalizer t in allUITexts)
		{
			if (t != null)
				t.RequestTranslate();
		}
	}
	
	public void RegisterForRetranslate()
	{
		if (allUITexts == null)
			allUITexts = new List<TextLocalizer>();
		
		if (!allUITexts.Contains(this))
		{
			allUITexts.Add(this);
		}
	}
	
	public static void DumpPOText()
	{
		string fullDump = string.Empty;
		foreach (LocStringData loc in allUIStrings)
		{
            // Escapes quotes and newlines, e.g. say "hi" becomes say \"hi\", so each msgid forms a
            // valid quoted .po string.
            string escaped = loc.displayString.Replace("\"", "\\\"");
            escaped = escaped.Replace("\n", "\\n");
            
			if (loc.comment != string.Empty)
				fullDump += "#. TRANSLATORS: " + loc.comment + "\n";
			
			fullDump += "msgid \"" + escaped +  "\"\n";
			
			fullDump +="msgstr \"\"\n\n";
		}
		
		fullDump += "This function needs to be updated for dictionary Resource.resourceDisplayNames!!!";
		Debug.Log(fullDump);
	}
	
	public static void NoteTextToBeTranslated(string text, string comment = "")
	{
		//If we register too late we might not catch a SetLocale call that comes before us
		if (allUIStrings == null)
			allUIStrings = new List<LocStringData>();

		if (!AllUIStringsContains(text))
		{
			allUIStrings.Add(new LocStringData(text, comment));
		}
	}
	
	/// <summary>
	/// Needs allUIStrings to exist already. It does a linear scan with exact string comparison.
	/// </summary>
	public static bool AllUIStringsContains(string text)
	{
		foreach (LocStringData loc in allUIStrings)
		{
			if (loc.displayString == text)
				return true;
		}
		return false;
	}
}
