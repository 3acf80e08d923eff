using UnityEngine;

/// <summary>
/// On a skill's cast effect. When the cast animation reaches its hit (CombatAnimationEvent
/// SKILL_CAST_HIT), Activate sends the skill's hit from its caster to the combat system as a
/// CombatEvent ATTACK carrying the skill; the combat system resolves it (RESOLVE_SKILL).
/// </summary>
public class SkillEffect : MonoBehaviour
{
	public void Activate(ICombatEntity source, Skill skill)
	{
		Game.gameStream.Publish(new CombatEvent { type = CombatEvent.EventType.ATTACK, source = source, skill = skill });
	}
}
