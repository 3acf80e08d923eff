/// <summary>
/// Skill request sent on the game stream; SkillManager toggles EQUIP into the slot and handles USE.
/// </summary>
public class SkillAction {
	public enum ActionType {
		VIEW,
		EQUIP,
		USE,
		INVENTORY_EQUIP_SKILL,
		INVENTORY_EQUIP_SLOT,
		INVENTORY_EQUIP_CANCEL,
		INVENTORY_SELECT_SKILL,
	}

	public ActionType type;
	public Skill skill;
	public int slot;
}
