// A monument gets the inspect button; any other message trigger (None) gets the talk button.
public enum MetaType {
	None,
	Monument,
}
