/// <summary>
/// Damage that falls from the sky on the targets; effectiveValue is a percentage of the
/// caster's magic, as for DamageEffect.
/// </summary>
public class AstropawEffect : Effect
{
}
