using System;

namespace Persistent
{
	/// <summary>
	/// The core loop cat. It starts at level 1 with 10 hp and 1 damage. xp counts within the
	/// current level; reaching the level's nextXp levels up and grants stat points, which AddHp
	/// and AddPDmg spend one per point.
	/// </summary>
	public class CatEntity
	{
		private static readonly LevelData[] levels =
		{
			new LevelData { nextXp = 3, statPoints = 2 },
			new LevelData { nextXp = 6, statPoints = 2 },
			new LevelData { nextXp = 10, statPoints = 2 },
			new LevelData { nextXp = 15, statPoints = 2 },
			new LevelData { nextXp = 21, statPoints = 2 },
			new LevelData { nextXp = 28, statPoints = 2 },
			new LevelData { nextXp = 36, statPoints = 2 },
			new LevelData { nextXp = 45, statPoints = 2 },
			new LevelData { nextXp = 55, statPoints = 2 },
			new LevelData { nextXp = 0, statPoints = 0 },
		};

		public CatData data;
		public int extraStatPoints;

		/// <summary>
		/// Whether the latest AddXp call levelled the cat up.
		/// </summary>
		public bool wasLeveledUp { get; private set; }

		public LevelData currentLevelData
		{
			get { return levels[Math.Min(data.stats.level, levels.Length) - 1]; }
		}

		public CatEntity()
		{
			data.stats.level = 1;
			data.stats.maxhp = data.stats.hp = 10;
			data.stats.pdmg = 1;
		}

		public void AddHp(int amount)
		{
			if (amount > extraStatPoints)
				return;
			extraStatPoints -= amount;
			data.stats.maxhp += amount;
		}

		public void AddPDmg(int amount)
		{
			if (amount > extraStatPoints)
				return;
			extraStatPoints -= amount;
			data.stats.pdmg += amount;
		}

		public void RestoreHp()
		{
			data.stats.hp = data.stats.maxhp;
		}

		public void TakeDamage(int amount)
		{
			data.stats.hp = Math.Max(0, data.stats.hp - amount);
		}

		public bool IsAlive()
		{
			return data.stats.hp > 0;
		}

		public void AddXp(int xp)
		{
			wasLeveledUp = false;
			data.stats.xp += xp;
			// Several levels can be gained at once; the last level (nextXp 0) keeps its xp.
			while (currentLevelData.nextXp > 0 && data.stats.xp >= currentLevelData.nextXp)
			{
				data.stats.xp -= currentLevelData.nextXp;
				extraStatPoints += currentLevelData.statPoints;
				data.stats.level++;
				wasLeveledUp = true;
			}
		}
	}
}
