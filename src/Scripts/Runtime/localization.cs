/*
 * Looks up display text by key for the current language from a table loaded once from an XML
 * resource. The static constructor loads the shared instance before any static member runs, and
 * every later call goes through that instance. Each entry holds one string per supported language,
 * and the chosen language is kept in player prefs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;

public class LocalizedString
{
	public bool m_OpenInEditor;
	public string m_Key;
	public string m_en;
	public string m_fr;
	public string m_it;
	public string m_de;
	public string m_es;
	public string m_pt;
	public string m_ru;
	public string m_sv;
	public string m_nl;

	/// <summary>
	/// Unknown enum values log an error and return an empty string.
	/// </summary>
	public string GetForLanguage( Localize.Language l )
	{
		switch(l)
		{
		case Localize.Language.English:		return m_en;
		case Localize.Language.French:		return m_fr;
		case Localize.Language.Italian:		return m_it;
		case Localize.Language.German:		return m_de;
		case Localize.Language.Spanish:		return m_es;
		case Localize.Language.Portuguese:	return m_pt;
		case Localize.Language.Russian:		return m_ru;
		case Localize.Language.Swedish:		return m_sv;
		case Localize.Language.Dutch:		return m_nl;
		default:
			Debug.LogError ("Unsupported language type?");
			break;
		}
		return string.Empty;
	}

	public void Clear()
	{
		m_en = string.Empty;
		m_fr = string.Empty;
		m_it = string.Empty;
		m_de = string.Empty;
		m_es = string.Empty;
		m_pt = string.Empty;
		m_ru = string.Empty;
		m_sv = string.Empty;
		m_nl = string.Empty;
	}
}

public class Localize
{
	public enum Language
	{
		English,
		French,
		Italian,
		German,
		Spanish,
		Portuguese,
		Russian,
		Swedish,
		Dutch,
	}

	static Localize s_Shared;

	Language m_CurrentLanguage;
	Dictionary<string, LocalizedString> m_Table;

	public Localize() { m_Table = new Dictionary<string, LocalizedString> (); }

	public static Dictionary<string,LocalizedString> GetTable()
	{
		return s_Shared.m_Table;
	}

	public static void SetLanguage(Language l)
	{
		s_Shared.m_CurrentLanguage = l;
		// Stored as the enum's integer, so the order of Language must stay stable for saved
		// choices to map back.
		PlayerPrefs.SetInt ("Language", (int)l);
		PlayerPrefs.Save ();
	}

	public static void SetDefaultLanguage()
	{
		// A missing setting reads as 0, which is English.
		s_Shared.m_CurrentLanguage = (Language)PlayerPrefs.GetInt ("Language", 0);
	}

	public static Language CurrentLanguage()
	{
		return s_Shared.m_CurrentLanguage;
	}

	public static string CurrentLanguageAsString()
	{
		switch(s_Shared.m_CurrentLanguage)
		{
		case Language.English:
			return "en";
		case Language.French:
			return "fr";
		case Language.Italian:
			return "it";
		case Language.German:
			return "de";
		case Language.Spanish:
			return "es";
		case Language.Portuguese:
			return "pt";
		case Language.Russian:
			return "ru";
		case Language.Swedish:
			return "sv";
		case Language.Dutch:
			return "nl";
		default:
			Debug.LogError ("Unsupported language: " + s_Shared.m_CurrentLanguage);
			break;
		}
		return string.Empty;
	}

	public static string Text(string key)
	{
		// A key with no entry gets one whose English text is the key and whose other languages are
		// empty, so it reads back as itself in English and as empty elsewhere. Null or empty keys
		// return empty.
		if (!string.IsNullOrEmpty (key))
		{
			if (!s_Shared.m_Table.ContainsKey (key)) {
				LocalizedString str = new LocalizedString ();
				str.Clear ();
				str.m_en = key;
				s_Shared.m_Table.Add (key, str);
			}

			LocalizedString ls = s_Shared.m_Table [key];
			return ls.GetForLanguage (s_Shared.m_CurrentLanguage);
		} else
			return string.Empty;
	}

	static Localize()
	{
		Load ();
	}

	public static void Load()
	{
		// Any failure, such as a missing asset or a duplicate m_Key making Add throw, is logged
		// and leaves an empty table, so Text still answers with the key fallback.
		try
		{
			TextAsset asset = Resources.Load("Data/Localization") as TextAsset;
			StringReader r = new StringReader(asset.text);
			XmlReader reader = XmlReader.Create(r);
			XmlSerializer formatter = new XmlSerializer(typeof(List<LocalizedString>));

			List<LocalizedString> loc = formatter.Deserialize( reader ) as List<LocalizedString>;
			s_Shared = new Localize ();

			foreach(LocalizedString l in loc)
			{
				s_Shared.m_Table.Add( l.m_Key, l );	
			}
		}
		catch(Exception e)
		{
			Debug.Log("Localization failed to load: " + e.Message);
			s_Shared = new Localize ();
		}
	}
}
