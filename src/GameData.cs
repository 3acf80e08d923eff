using System;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// The live state of the game, with new-game defaults. Game creates it in Awake; SaveManager
/// fills it from a save.
/// </summary>
[Serializable]
public class GameData {
	[Serializable]
	public class SystemData {
		public bool GameStarted { get; set; }
		public bool IsSmallDevice;
		// Quests turn these off while their animations play.
		public bool CanOpenInventory = true;
		public bool CanOpenMinimap = true;
		// Kept by the minimap, inventory and menu screens while they open, show and close.
		public bool IsMinimapOpening;
		public bool IsMinimapOpened;
		public bool IsMinimapClosing;
		public bool IsInventoryOpening;
		public bool IsInventoryOpened;
		public bool IsInventoryClosing;
		public bool IsSkillUIOpened;
		public bool IsSystemMenuOpened;
		public BoolReactiveProperty ShowObjectiveTrackers = new BoolReactiveProperty(true);
		// False while a modal window is open.
		public BoolReactiveProperty ShowWorldUI = new BoolReactiveProperty(true);
		// Gameplay is paused (Game.Deactivate, the system menu).
		public BoolReactiveProperty IsPaused = new BoolReactiveProperty(false);
		public BoolReactiveProperty IsAnimationPaused = new BoolReactiveProperty(false);
	}

	[Serializable]
	public class MewData {
		// False once the bonus game has been unlocked in an earlier session; true when it is unlocked
		// for the first time in this one.
		public bool isFirstUnlocked = true;
		public BoolReactiveProperty isUnlocked = new BoolReactiveProperty(false);
		public bool isMewGame;
		public MewGameModifiers modifiers = MewGameModifiers.None;
		public IntReactiveProperty livesLeft = new IntReactiveProperty(0);
		// Seconds played in this bonus game.
		public FloatReactiveProperty timePlayed = new FloatReactiveProperty(0);
		// Set when the bonus game ends: true when its quest line was finished.
		public BoolReactiveProperty isComplete = new BoolReactiveProperty(false);
	}

	[Serializable]
	public class WorldData {
		// Every quest by id, shared with QuestManager (QuestManager.LoadData).
		public Dictionary<string, Quest> quests = new Dictionary<string, Quest>();
		// Cells of the world map around the player; set by whoever builds the grid of a scene.
		public WorldGrid grid;
	}

	public SystemData system = new SystemData();
	public MewData mew = new MewData();
	public PlayerData player = new PlayerData();
	public WorldData world = new WorldData();
}
