using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

/// <summary>
/// Holds the loaded string table: Resources/Localization/{language}, a JSON object of key to text.
/// English is the one language shipped, loaded on first use.
/// </summary>
public class LocalizationManager {
	private const string TablePath = "Localization/";

	private static LocalizationManager m_instance;

	private Dictionary<string, string> m_texts = new Dictionary<string, string>();

	public static LocalizationManager instance {
		get {
			if (m_instance == null) {
				m_instance = new LocalizationManager();
				m_instance.Load(LocalizationLang.English);
			}
			return m_instance;
		}
	}

	public LocalizationLang loadedLocalizationLang { get; private set; }

	/// <summary>
	/// Scale for texts that are sized in code, for languages whose words run longer; 1 for
	/// English.
	/// </summary>
	public float FontSizeMultiplier { get; private set; }

	private void Load(LocalizationLang lang) {
		loadedLocalizationLang = lang;
		FontSizeMultiplier = 1f;
		m_texts.Clear();

		TextAsset table = Resources.Load<TextAsset>(TablePath + lang);
		JSONObject json = table != null ? JSONObject.Parse(table.text) : null;
		if (json == null) {
			Debug.LogError("Localization table " + TablePath + lang + " is missing or not valid JSON");
			return;
		}

		foreach (KeyValuePair<string, JSONValue> kvp in json) {
			m_texts[kvp.Key] = kvp.Value.Str;
		}
	}

	/// <summary>
	/// The text of key, or null when the table has no such key.
	/// </summary>
	public string GetText(string key) {
		string text;
		return m_texts.TryGetValue(key, out text) ? text : null;
	}
}
