using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// The player's state, with new-game defaults.
/// </summary>
[Serializable]
public class PlayerData {
	[Serializable]
	public class ProgressionData {
		public IntReactiveProperty level = new IntReactiveProperty(1);
		// Experience gathered toward the next level.
		public IntReactiveProperty xp = new IntReactiveProperty(0);
		// The level the HUD last showed.
		public int lastLevel = 1;
	}

	[Serializable]
	public class CurrencyData {
		public IntReactiveProperty gold = new IntReactiveProperty(0);
	}

	[Serializable]
	public class WorldMapData {
		public Vector3ReactiveProperty position = new Vector3ReactiveProperty(Vector3.zero);
		public Vector3ReactiveProperty facing = new Vector3ReactiveProperty(Vector3.right);
		// Where the player wakes up after dying: the last catnap or quest start.
		public Vector3ReactiveProperty lastCheckpoint = new Vector3ReactiveProperty(Vector3.zero);
		public BoolReactiveProperty isFlying = new BoolReactiveProperty(false);
		public BoolReactiveProperty isTakingOff = new BoolReactiveProperty(false);
		public BoolReactiveProperty isLanding = new BoolReactiveProperty(false);
	}

	[Serializable]
	public class SkillsData {
		public const int SlotCount = 4;
		public List<Skill> obtained = new List<Skill>();
		// One entry per skill slot, null when empty.
		public ReactiveCollection<Skill> equipped = new ReactiveCollection<Skill>(new Skill[SlotCount]);
	}

	[Serializable]
	public class EquipmentData {
		// Obtained equipment by id.
		public Dictionary<int, Equipment> obtained = new Dictionary<int, Equipment>();
		// Equipment id per EquipData.PartType slot, -1 when empty.
		public int[] equipped = new int[] { -1, -1, -1 };
	}

	[Serializable]
	public class QuestData {
		public Quest currentMainQuest;
		public Quest currentSideQuest;
		public BoolReactiveProperty isOnSideQuest = new BoolReactiveProperty(false);
	}

	[Serializable]
	public class MetaData {
		public List<CollectionData> chestsCollected = new List<CollectionData>();
		public List<CollectionData> monumentsVisited = new List<CollectionData>();
		public List<CollectionData> cavesCompleted = new List<CollectionData>();
		public ReactiveProperty<Unlockables> unlocks = new ReactiveProperty<Unlockables>(Unlockables.None);
		// Ids of completed quests, once per completion.
		public List<string> questsCompleted = new List<string>();
	}

	public ProgressionData progression = new ProgressionData();
	public CombatData combat = new CombatData();
	public CurrencyData currency = new CurrencyData();
	public WorldMapData worldmap = new WorldMapData();
	public SkillsData skills = new SkillsData();
	public EquipmentData equipment = new EquipmentData();
	public QuestData quest = new QuestData();
	public MetaData meta = new MetaData();
	public InventoryData inventory = new InventoryData();
}
