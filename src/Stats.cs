/// <summary>
/// The stats of a combat entity gathered for the combat system.
/// </summary>
public class Stats
{
	public IntStat health;
	public IntStat defence;
	public IntStat attack;
	public IntStat magic;
	public FloatStat moveSpeed;
	public IntStat increasedAttackSpeed;
	public IntStat physicalResistance;
	public IntStat magicResistance;
	public IntStat physicalBuff;
	public IntStat magicalBuff;
}
