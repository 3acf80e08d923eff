/*
 * A combat message of one of seven types, carrying the entities, attack or skill involved.
 */
using System.Collections.Generic;

public class CombatEvent {
	public enum EventType {
		ATTACK,
		RESOLVE_ATTACK,
		ATTACK_RESOLVED,
		RESOLVE_SKILL,
		END,
		ENTER,
		EXIT,
	}

	public EventType type;
	public ICombatEntity source;
	public ICombatEntity target;
	public List<ICombatEntity> targets;
	public ICombatEntity loser;
	public Attack attack;
	public Skill skill;
}
