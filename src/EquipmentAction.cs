/// <summary>
/// On EQUIP, EquipmentManager wears the item; otherwise it empties the item's part slot.
/// </summary>
public class EquipmentAction {
	public enum ActionType {
		EQUIP,
		UNEQUIP,
	}

	public ActionType type;
	public Equipment equipment;
}
