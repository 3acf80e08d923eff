namespace Persistent
{
	/// <summary>
	/// One level of the cat: the xp that completes it (0 at the last level) and the stat points
	/// the level-up grants.
	/// </summary>
	public struct LevelData
	{
		public int nextXp;
		public int statPoints;
	}
}
