/// <summary>
/// An action on a GameTrigger; Enter is its only kind.
/// </summary>
public class TriggerAction {
	public enum ActionType {
		Enter,
	}

	public ActionType type;
	public GameTrigger trigger;
}
