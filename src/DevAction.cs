/// <summary>
/// An action of the given type: opening or closing the minimap.
/// </summary>
public class DevAction {
	public enum ActionType {
		OPEN_MINIMAP,
		CLOSED_MINIMAP,
	}

	public ActionType type;
}
