/// <summary>
/// Bonus game event; ExitEndScene ends the end scene after its exit button.
/// </summary>
public class MewGameEvent {
	public enum EventType {
		ExitEndScene,
	}

	public EventType type;
}
