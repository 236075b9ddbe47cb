// Stand-in for I2 Localization's LocalizationManager (not the library): the terms and their translations
// come from Resources/I2Languages.csv: a "Key" column, then one column per language; no cell holds a comma.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();

		public static event OnLocalizeCallback OnLocalizeEvent;

		static string currentLanguage = "English";
		static string[] languages;
		static Dictionary<string, string[]> terms;

		// Only a language of the terms file is taken; setting it localizes every active Localize and then
		// fires OnLocalizeEvent, as I2 does when the language changes.
		public static string CurrentLanguage
		{
			get { return currentLanguage; }
			set
			{
				Load();
				if (value == currentLanguage || Array.IndexOf(languages, value) < 1)
				{
					return;
				}
				currentLanguage = value;
				foreach (Localize l in UnityEngine.Object.FindObjectsOfType<Localize>())
				{
					l.OnLocalize();
				}
				if (OnLocalizeEvent != null)
				{
					OnLocalizeEvent();
				}
			}
		}

		// A term that the file lacks gives null, as I2 does.
		public static string GetTermTranslation(string term)
		{
			Load();
			string[] row;
			if (string.IsNullOrEmpty(term) || !terms.TryGetValue(term, out row))
			{
				return null;
			}
			return row[Array.IndexOf(languages, currentLanguage)];
		}

		public static void Reset()
		{
			currentLanguage = "English";
			OnLocalizeEvent = null;
		}

		static void Load()
		{
			if (terms != null)
			{
				return;
			}
			string[] lines = Resources.Load<TextAsset>("I2Languages").text.Replace("\r", "").Split('\n');
			languages = lines[0].Split(',');
			terms = new Dictionary<string, string[]>();
			for (int i = 1; i < lines.Length; i++)
			{
				if (lines[i].Length > 0)
				{
					string[] cells = lines[i].Split(',');
					terms[cells[0]] = cells;
				}
			}
		}
	}
}
