using UnityEngine;

/// <summary>
/// On a trap skill's cast effect. StartTrap arms the trap when it is laid; when it springs
/// (CombatAnimationEvent TRAP_SKILL_ACTIVATED), Activate sends the skill's hit from its caster to
/// the combat system as a CombatEvent ATTACK carrying the skill, once per laying.
/// </summary>
public class TrapSkill : MonoBehaviour
{
	private bool isArmed;

	public void StartTrap()
	{
		isArmed = true;
	}

	public void Activate(ICombatEntity source, Skill skill)
	{
		if (!isArmed)
			return;
		isArmed = false;

		Game.gameStream.Publish(new CombatEvent { type = CombatEvent.EventType.ATTACK, source = source, skill = skill });
	}
}
