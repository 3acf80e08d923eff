using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Strings by key from the table Resources/Localization/strings (CSV: a header line, then the key
/// and one column per LanguageCode in its order; no quoting, so no commas in the texts). An empty
/// cell falls back to English; an unknown key is returned as it is, so text that is already
/// localized passes through.
/// </summary>
public class LocalizationManager {
	static LocalizationManager _instance;
	public static LocalizationManager instance {
		get {
			if (_instance == null) {
				_instance = new LocalizationManager();
			}
			return _instance;
		}
	}

	class BoundText {
		public TextMeshProUGUI text;
		public StringKey key;
		public FontType font;
	}

	public LanguageCode currentLanguage { get; private set; }

	readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>();
	readonly Dictionary<LanguageCode, TMP_FontAsset> primaryFonts = new Dictionary<LanguageCode, TMP_FontAsset>();
	readonly List<BoundText> boundTexts = new List<BoundText>();

	LocalizationManager() {
		currentLanguage = LanguageCode.English;
		string[] lines = Resources.Load<TextAsset>("Localization/strings").text.Split('\n');
		for (int i = 1; i < lines.Length; i++) {
			string[] cells = lines[i].TrimEnd('\r').Split(',');
			table[cells[0]] = cells;
		}
	}

	public string GetString(StringKey key) {
		return GetString(key.ToString());
	}

	public string GetString(string key) {
		string[] cells;
		if (key == null || !table.TryGetValue(key, out cells)) {
			return key;
		}
		int column = (int)currentLanguage + 1;
		return column < cells.Length && cells[column].Length > 0 ? cells[column] : cells[1];
	}

	/// <summary>
	/// Takes a LanguageCode name (as kept in PlayerPrefs "Language"), then refreshes bound texts.
	/// </summary>
	public void SetLanguage(string language) {
		LanguageCode code;
		if (!Enum.TryParse(language, out code)) {
			Debug.LogWarning("LocalizationManager - unknown language " + language);
			return;
		}
		currentLanguage = code;
		UpdateStrings();
	}

	/// <summary>
	/// The font that has the glyphs of the language. Missing art: a placeholder asset per language.
	/// </summary>
	public TMP_FontAsset GetPrimaryFont(LanguageCode language) {
		TMP_FontAsset font;
		if (!primaryFonts.TryGetValue(language, out font)) {
			font = ScriptableObject.CreateInstance<TMP_FontAsset>();
			font.name = "Primary-" + language;
			primaryFonts.Add(language, font);
		}
		return font;
	}

	/// <summary>
	/// Shows the key's string in the text now and again on every UpdateStrings.
	/// </summary>
	public void Bind(TextMeshProUGUI text, StringKey key, FontType font) {
		boundTexts.RemoveAll(b => b.text == text);
		var bound = new BoundText { text = text, key = key, font = font };
		boundTexts.Add(bound);
		Apply(bound);
	}

	/// <summary>
	/// Re-applies every bound text in the current language; destroyed texts are dropped.
	/// </summary>
	public void UpdateStrings() {
		boundTexts.RemoveAll(b => b.text == null);
		foreach (BoundText bound in boundTexts) {
			Apply(bound);
		}
	}

	void Apply(BoundText bound) {
		bound.text.text = GetString(bound.key);
		if (bound.font == FontType.Primary) {
			bound.text.font = GetPrimaryFont(currentLanguage);
		}
	}
}
