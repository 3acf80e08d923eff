/// <summary>
/// Plain stats of a core loop fighter (cat or enemy).
/// </summary>
public struct EntityStats
{
	public int level;
	public int xp;
	public int hp;
	public int pdmg;
	public int maxhp;
}
