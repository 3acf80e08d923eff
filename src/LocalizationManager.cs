using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// Strings by key from the table Resources/Localization/strings (CSV: a "key" column, then one
/// column per LanguageCode name). An empty cell falls back to English; an unknown key is returned
/// as it is, so text that is already localized passes through.
/// </summary>
public class LocalizationManager {
	public const string StringTablePath = "Localization/strings";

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
	readonly Dictionary<LanguageCode, int> columns = new Dictionary<LanguageCode, int>();
	readonly Dictionary<LanguageCode, TMP_FontAsset> primaryFonts = new Dictionary<LanguageCode, TMP_FontAsset>();
	readonly List<BoundText> boundTexts = new List<BoundText>();

	LocalizationManager() {
		currentLanguage = LanguageCode.English;
		TextAsset asset = Resources.Load<TextAsset>(StringTablePath);
		if (asset == null) {
			Debug.LogError("LocalizationManager - no string table at " + StringTablePath);
			return;
		}
		Load(asset.text);
	}

	void Load(string csv) {
		bool header = true;
		foreach (string line in csv.Split('\n')) {
			if (line.Trim().Length == 0) continue;
			string[] cells = SplitCsvLine(line.TrimEnd('\r'));
			if (header) {
				header = false;
				for (int i = 1; i < cells.Length; i++) {
					LanguageCode code;
					if (Enum.TryParse(cells[i].Trim(), out code)) {
						columns[code] = i;
					}
				}
				continue;
			}
			table[cells[0].Trim()] = cells;
		}
	}

	static string[] SplitCsvLine(string line) {
		var cells = new List<string>();
		var cell = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++) {
			char c = line[i];
			if (quoted) {
				if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') {
					cell.Append('"');
					i++;
				} else if (c == '"') {
					quoted = false;
				} else {
					cell.Append(c);
				}
			} else if (c == '"') {
				quoted = true;
			} else if (c == ',') {
				cells.Add(cell.ToString());
				cell.Length = 0;
			} else {
				cell.Append(c);
			}
		}
		cells.Add(cell.ToString());
		return cells.ToArray();
	}

	public string GetString(StringKey key) {
		return GetString(key.ToString());
	}

	public string GetString(string key) {
		string[] cells;
		if (key == null || !table.TryGetValue(key, out cells)) {
			return key;
		}
		string text = Cell(cells, currentLanguage);
		if (string.IsNullOrEmpty(text)) {
			text = Cell(cells, LanguageCode.English);
		}
		return string.IsNullOrEmpty(text) ? key : text;
	}

	string Cell(string[] cells, LanguageCode language) {
		int column;
		if (!columns.TryGetValue(language, out column) || column >= cells.Length) {
			return null;
		}
		return cells[column];
	}

	/// <summary>
	/// Takes a LanguageCode name (as kept in PlayerPrefs "Language"), then refreshes bound texts.
	/// </summary>
	public void SetLanguage(string language) {
		LanguageCode code;
		if (!Enum.TryParse(language, true, out code) || !Enum.IsDefined(typeof(LanguageCode), code)) {
			Debug.LogWarning("LocalizationManager - unknown language " + language);
			return;
		}
		currentLanguage = code;
		UpdateStrings();
	}

	/// <summary>
	/// The font that has the glyphs of the language: the CJK languages have one each, the others
	/// share a Latin one. Missing art: placeholder assets, one per font.
	/// </summary>
	public TMP_FontAsset GetPrimaryFont(LanguageCode language) {
		LanguageCode fontLanguage = language;
		if (language != LanguageCode.Japanese && language != LanguageCode.Korean &&
			language != LanguageCode.ChineseSimplified && language != LanguageCode.ChineseTraditional) {
			fontLanguage = LanguageCode.English;
		}
		TMP_FontAsset font;
		if (!primaryFonts.TryGetValue(fontLanguage, out font)) {
			font = ScriptableObject.CreateInstance<TMP_FontAsset>();
			font.name = "Primary-" + fontLanguage;
			primaryFonts.Add(fontLanguage, font);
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
