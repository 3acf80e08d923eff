/// <summary>
/// Announces a skill change; SkillManager publishes EQUIPPED, UNEQUIPPED and USED events.
/// </summary>
public class SkillEvent {
	public enum EventType {
		OBTAINED,
		UPGRADED,
		EQUIPPED,
		UNEQUIPPED,
		USED,
		RAGE_GENERATED,
	}

	public EventType type;
	public Skill skill;
}
