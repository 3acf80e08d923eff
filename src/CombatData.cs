using UniRx;

/// <summary>
/// Combat values of an enemy or of the player (gameData.player.combat). Every field starts at
/// zero, so new CombatData() is usable as is; Enemy.Init replaces them with its own. maxMana,
/// currentMana, the defence regeneration timings and isInCombat are only used for the player.
/// </summary>
public class CombatData
{
	public IntStat hp = new IntStat(0);
	public IntStat defence = new IntStat(0);
	public IntStat attack = new IntStat(0);
	public IntStat magic = new IntStat(0);
	public IntStat physicalResistance = new IntStat(0);
	public IntStat magicalResistance = new IntStat(0);
	public IntStat increasedAttackSpeed = new IntStat(0, -100, 600);
	public IntStat physicalBuff = new IntStat(0, -1000, 1000);
	public IntStat magicalBuff = new IntStat(0, -1000, 1000);
	public IntStat maxMana = new IntStat(0);

	public FloatReactiveProperty baseAttackSpeed = new FloatReactiveProperty(0);
	public FloatReactiveProperty baseAttackTime = new FloatReactiveProperty(0);

	public IntReactiveProperty currentHealth = new IntReactiveProperty(0);
	public IntReactiveProperty currentDefence = new IntReactiveProperty(0);
	public IntReactiveProperty currentMana = new IntReactiveProperty(0);

	// Seconds between defence regeneration ticks, and the wait after combat before the first.
	public FloatReactiveProperty defenceRegenTime = new FloatReactiveProperty(0);
	public FloatReactiveProperty defenceRegenDelay = new FloatReactiveProperty(0);

	public BoolReactiveProperty isInCombat = new BoolReactiveProperty(false);
}
