/*
 * Names an animation moment, a trap skill or cast hit, and the object that sent it.
 */
using UnityEngine;

public class CombatAnimationEvent {
	public enum EventType {
		TRAP_SKILL_ACTIVATED,
		SKILL_CAST_HIT,
	}

	public EventType type;
	public GameObject sender;
}
