/// <summary>
/// Font choices; Primary is the only one declared.
/// </summary>
public enum FontType {
	Primary,
}
