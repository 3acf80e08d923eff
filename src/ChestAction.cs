public class ChestAction {
	public enum ActionType {
		INSPECT,
	}

	public ActionType type;
	public ChestTrigger trigger;
}
