namespace Persistent
{
	/// <summary>
	/// The core loop cat's persistent values.
	/// </summary>
	public struct CatData
	{
		public EntityStats stats;
	}
}
