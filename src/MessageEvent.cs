/*
 * Carries a message trigger and its MMessageBlock when inspected or shown.
 */
using CatQuest.Data.Toggle;

public class MessageEvent {
	public enum EventType {
		INSPECTED,
		SHOW_MESSAGE,
	}

	public EventType type;
	public GameTrigger trigger;
	public MMessageBlock block;
}
