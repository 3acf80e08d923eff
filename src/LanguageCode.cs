// One column per language in Resources/Localization/strings, in this order.
public enum LanguageCode {
	English,
	French,
	Italian,
	German,
	Spanish,
	Portuguese,
	Russian,
	Japanese,
	Korean,
	ChineseSimplified,
	ChineseTraditional,
}
