/// <summary>
/// The player's choice at an ArcaneTempleTrigger: enter the temple or skip it.
/// </summary>
public class TempleAction {
	public enum ActionType {
		ENTER,
		SKIP,
	}

	public ActionType type;
	public ArcaneTempleTrigger trigger;
}
