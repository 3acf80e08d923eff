/// <summary>
/// Damage to the targets; effectiveValue is a percentage of the caster's magic.
/// </summary>
public class DamageEffect : Effect
{
}
