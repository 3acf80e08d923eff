/// <summary>
/// A panel-state notice; Quest advances its message blocks on MESSAGE_HIDDEN.
/// </summary>
public class PanelSystemEvent {
	public enum EventType {
		HIDDEN,
		MESSAGE_SHOWN,
		MESSAGE_HIDDEN,
	}

	public EventType type;
}
