/// <summary>
/// Restores health; effectiveValue is a flat amount of HP.
/// </summary>
public class HealEffect : Effect
{
}
