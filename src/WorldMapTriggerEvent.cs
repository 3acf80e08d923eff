// An EXIT with no trigger clears every trigger button.
public class WorldMapTriggerEvent {
	public enum EventType {
		ENTER,
		EXIT,
	}

	public EventType type;
	public GameTrigger trigger;
}
