/// <summary>
/// Event value naming one KitCat action: ENTER or SKIP.
/// </summary>
public class KitCatAction {
	public enum ActionType {
		ENTER,
		SKIP,
	}

	public ActionType type;
}
