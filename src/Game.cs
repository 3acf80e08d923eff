using UniRx;
using UnityEngine;

/// <summary>
/// Root of the boot scene: the game's data, its event stream and its managers, reached through
/// Game.instance and Game.gameStream. Its Awake must run before any other script's.
/// </summary>
public class Game : MonoBehaviour {
	public static Game instance;
	public static GameStream gameStream;

	public GameData gameData;
	public StaticGameData staticGameData;

	[Header("Managers")]
	public SaveManager saveManager;
	public QuestManager questManager;
	public SceneStackManager sceneManager;
	public MewGameManager mewManager;
	public PlayerManager playerManager;
	public EquipmentManager equipmentManager;
	public SkillManager skillManager;
	public EnemyManager enemyManager;
	public ChestManager chestManager;
	public WorldmapManager worldmapManager;

	[Header("Services")]
	public AudioManager audioManager;
	public InputHandler input;
	public GUISystem guiSystem;
	public Camera worldCamera;
	// Scale of the world-space UI (combat group, panels) on this screen.
	public float uiScale = 1f;

	public PlayerController player;

	// Feature controls are on unless a quest turns them off for a while.
	FeatureControls featureControls = FeatureControls.Triggers;

	/// <summary>
	/// Gameplay is paused: a menu, loader or cutscene scene is active, or the system menu is open.
	/// </summary>
	public bool IsPaused {
		get { return gameData.system.IsPaused.Value; }
	}

	void Awake() {
		instance = this;
		gameStream = new GameStream();
		staticGameData = new StaticGameData();
		gameData = new GameData();
		BindPlayerProgression();
		// The root outlives the boot scene: SceneStackManager.ChangeScene unloads every stacked scene.
		DontDestroyOnLoad(gameObject);

		saveManager = GetComponentInChildren<SaveManager>(true);
		questManager = GetComponentInChildren<QuestManager>(true);
		sceneManager = GetComponentInChildren<SceneStackManager>(true);
		mewManager = GetComponentInChildren<MewGameManager>(true);
		playerManager = GetComponentInChildren<PlayerManager>(true);
		equipmentManager = GetComponentInChildren<EquipmentManager>(true);
		skillManager = GetComponentInChildren<SkillManager>(true);
		enemyManager = GetComponentInChildren<EnemyManager>(true);
		chestManager = GetComponentInChildren<ChestManager>(true);
		worldmapManager = GetComponentInChildren<WorldmapManager>(true);
		audioManager = GetComponentInChildren<AudioManager>(true);
		input = GetComponentInChildren<InputHandler>(true);
		guiSystem = GetComponentInChildren<GUISystem>(true);
		worldCamera = GetComponentInChildren<Camera>(true);
		player = GetComponentInChildren<PlayerController>(true);

		questManager.LoadData();
		questManager.Initialize();
		saveManager.Initialize();
		foreach (var window in GetComponentsInChildren<CatQuest.UI.Window>(true)) {
			window.Initialize(this);
		}
		// Leaving the bonus game's end scene ends the run's quest, resets the game's parts and loads
		// the main menu, then finishes the bonus game's reset.
		gameStream.EventsOfType<MewGameEvent>().Where(e => e.type == MewGameEvent.EventType.ExitEndScene)
			.Subscribe(_ => {
				questManager.ResetQuest();
				gameStream.Publish(new SystemEvent { type = SystemEvent.EventType.RESET });
				sceneManager.ChangeScene("Title", () => {
					mewManager.LateReset();
					gameStream.Publish(new SystemEvent { type = SystemEvent.EventType.LATE_RESET });
				});
			});
	}

	/// <summary>
	/// Resumes gameplay when a gameplay scene becomes active.
	/// </summary>
	public void Activate() {
		gameData.system.IsPaused.Value = false;
	}

	/// <summary>
	/// Pauses gameplay while a menu, loader or cutscene scene is active.
	/// </summary>
	public void Deactivate() {
		gameData.system.IsPaused.Value = true;
	}

	public bool HasFeatureControlFlag(FeatureControls flag) {
		return (featureControls & flag) == flag;
	}

	public void DisableFeatureControl(FeatureControls flag) {
		featureControls &= ~flag;
	}

	/// <summary>
	/// Puts the control back to its default (on).
	/// </summary>
	public void ResetFeatureControl(FeatureControls flag) {
		featureControls |= flag;
	}

	public bool IsUnlocked(Unlockables unlockable) {
		return (gameData.player.meta.unlocks.Value & unlockable) == unlockable;
	}

	public void UnlockMewGame() {
		saveManager.UnlockMewGame();
	}

	/// <summary>
	/// The player's stats follow the level, and enough experience raises the level: experience is
	/// counted toward the next level and what goes past it carries over.
	/// </summary>
	void BindPlayerProgression() {
		GameValues.PlayerStats stats = staticGameData.values.playerStats;
		PlayerData playerData = gameData.player;
		CombatData combat = playerData.combat;

		combat.maxMana.baseValue = stats.baseMana;
		combat.defenceRegenTime.Value = stats.defenceRegenTime;
		combat.defenceRegenDelay.Value = stats.defenceRegenDelay;

		playerData.progression.level.Subscribe(level => {
			combat.hp.baseValue = Formula.GetStatValue(stats.baseHealth, stats.healthMultiplierPerLevel, level);
			combat.attack.baseValue = Formula.GetStatValue(stats.baseAttack, stats.attackMultiplierPerLevel, level);
			combat.magic.baseValue = Formula.GetStatValue(stats.baseMagic, stats.magicMultiplierPerLevel, level);
			combat.defence.baseValue = Formula.GetStatValue(stats.baseDefence, stats.defenceMultiplierPerLevel, level);
		});

		combat.currentHealth.Value = combat.hp.Value;
		combat.currentMana.Value = combat.maxMana.Value;
	}

	// Levels rise at the end of the frame, once every part has seen the experience added: raised
	// inside its change, later listeners would get the old value after the new one.
	void LateUpdate() {
		var progression = gameData.player.progression;
		int maxLevel = staticGameData.values.playerStats.maxLevel;
		while (progression.level.Value < maxLevel && progression.xp.Value >= ExpToNextLevel(progression.level.Value)) {
			int need = ExpToNextLevel(progression.level.Value);
			progression.level.Value++;
			progression.xp.Value -= need;
			gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.LEVELED_UP });
			gameStream.Publish(new SaveEvent { type = SaveEvent.EventType.LEVELED_UP });
		}
	}

	int ExpToNextLevel(int level) {
		return mewManager.IsModifierActive(MewGameModifiers.NakedCat)
			? Formula.MewExpToNextLevel(level)
			: Formula.ExpToNextLevel(level);
	}
}
