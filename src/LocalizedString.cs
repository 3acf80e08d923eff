using System.Xml.Serialization;

/// <summary>
/// A string table key, read from XML as the element's text (&lt;name&gt;KEY&lt;/name&gt;). ToString gives the
/// text in the current language; text that is not a key is shown as it is.
/// </summary>
public class LocalizedString {
	[XmlText]
	public string key;

	public LocalizedString() { }

	public LocalizedString(string text) {
		key = text;
	}

	public override string ToString() {
		return LocalizationManager.instance.GetString(key);
	}
}
