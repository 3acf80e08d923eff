public class CaveEvent {
	public enum EventType {
		EXITED,
	}

	public EventType type;
}
