/// <summary>
/// Event that InventoryWindow handles: TOGGLE opens it on tab, or closes it.
/// </summary>
public class InventoryAction {
	public enum ActionType {
		TOGGLE,
	}

	public ActionType type;
	public InventoryWindow.TabType tab;
}
