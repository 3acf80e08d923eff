/// <summary>
/// Carries only which stage of a scene change happened.
/// </summary>
public class SceneEvent {
	public enum EventType {
		TransitionStarted,
		Entered,
		TransitionCompleted,
		Exited,
	}

	public EventType type;
}
