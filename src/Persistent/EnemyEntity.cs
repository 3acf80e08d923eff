using System;

namespace Persistent
{
	/// <summary>
	/// The core loop enemy: a copy of its EnemyData whose stats take the damage.
	/// </summary>
	public class EnemyEntity
	{
		public EnemyData data;

		public void Initialize(EnemyData data)
		{
			this.data = data;
		}

		public void TakeDamage(int amount)
		{
			data.stats.hp = Math.Max(0, data.stats.hp - amount);
		}

		public bool IsAlive()
		{
			return data.stats.hp > 0;
		}
	}
}
