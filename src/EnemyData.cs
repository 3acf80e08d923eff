/// <summary>
/// Runtime data of one enemy. A struct, so default(EnemyData) is the zero enemy and copies keep
/// their own stats; bio, combat, worldmap and ai are classes shared by every copy.
/// </summary>
public struct EnemyData
{
	public EnemyBioData bio;
	public CombatData combat;
	public EnemyWorldMapData worldmap;
	public EnemyAIData ai;
	public EntityStats stats;
}
