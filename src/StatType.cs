/// <summary>
/// The stats a StatModifierEffect can raise, each by a percentage.
/// </summary>
public enum StatType {
	PhysicalBuff,
	MagicalBuff,
}
