using TMPro;

public static class TextExtensions {
	/// <summary>
	/// Shows the key's string in the given font, and again after each language change.
	/// </summary>
	public static void BindText(this TextMeshProUGUI text, StringKey key, FontType font) {
		LocalizationManager.instance.Bind(text, key, font);
	}
}
