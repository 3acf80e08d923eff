public class CaveAction {
	public enum ActionType {
		ENTER,
		EXIT,
	}

	public ActionType type;
	public string caveId;
}
