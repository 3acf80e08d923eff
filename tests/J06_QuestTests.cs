/*
 * Tests that drive a freshly booted game through its quest system, with only published event
 * strings, frame steps, trigger entries and a few direct calls, then check the player's quest
 * state, gold, level and which quest objects and triggers are active. Game.instance is static and
 * shared by every step, and each test builds its own GameFixture and disposes it at the end. Most
 * tests start from a new game and end by asserting that the engine logged no errors.
 * GameFixture.Record only sees events published after it is called, so where it is called decides
 * which quest events an assertion can see.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class J06_QuestTests
{
	/// <summary>
	/// These are properties, not cached fields: each use reads Game.instance again, so after
	/// game.Boot() in the death test they reach whatever instance is current then.
	/// </summary>
	static PlayerData Player => Game.instance.gameData.player;
	static QuestManager Quests => Game.instance.questManager;

	/// <summary>
	/// activeSelf is the object's own flag, so this checks whether quest code switched that object
	/// on or off, not whether its parents are active.
	/// </summary>
	static bool On(GameFixture game, string path) => game.Find(path).activeSelf;

	// MainQuest_001 from its first block to its GOTO objective (the guide shown).
	static void ToGotoVillage(GameFixture game)
	{
		// Each CloseMessage publishes one MESSAGE_HIDDEN and steps half a second, so two closes
		// move MainQuest_001 from its opening block to index 2. Tests that start from this point
		// depend on that count.
		game.CloseMessage(2);
		Assert.Equal(2, Player.quest.currentMainQuest.index);
	}

	[Fact]
	public void J06_MainQuestRunsToItsRewardAndTheNextQuest()
	{
		using var game = new GameFixture().NewGame();
		// Recording starts after NewGame, so the assertions below see only the quest events raised
		// by the steps of this test.
		var events = GameFixture.Record<QuestEvent>();
		Assert.Equal("MainQuest_001", Player.quest.currentMainQuest.id);
		Assert.False(On(game, "Triggers/goto_village"));
		Assert.False(On(game, "QuestObjects/npc_guide"));

		ToGotoVillage(game);
		Assert.True(On(game, "QuestObjects/npc_guide"));
		Assert.True(On(game, "Triggers/goto_village"));
		game.Enter("goto_village");
		Assert.False(On(game, "Triggers/goto_village"));
		game.Publish("EnemySpawnerEvent CLEARED spawner=Spawners/spawner_wolves");
		game.Step(0.5f);
		Assert.Contains("The wolves are gone.", events.Last(e => e.type == QuestEvent.EventType.SHOW_MESSAGE).messages);

		game.CloseMessage();
		Assert.Single(events, e => e.type == QuestEvent.EventType.QUEST_COMPLETE && e.questId == "MainQuest_001");
		Assert.True(Player.progression.level.Value > 1);
		Assert.Equal(50, Player.currency.gold.Value);
		Assert.False(Game.instance.HasFeatureControlFlag(FeatureControls.Triggers));
		Assert.False(On(game, "QuestObjects/npc_guide"));

		// The quest-complete panel ends its animation.
		game.Publish("QuestEvent QUEST_COMPLETE_ANIM_END");
		game.Step(0.5f);
		Assert.True(Game.instance.HasFeatureControlFlag(FeatureControls.Triggers));
		Assert.Equal("MainQuest_012", Player.quest.currentMainQuest.id);
		Assert.Equal("MainQuest_012", events.Last(e => e.type == QuestEvent.EventType.SHOW_MESSAGE).questId);
		// Only MainQuest_001 has been completed at this point, so the completed list holds exactly
		// that one id, and the side-quest count stays at 0.
		Assert.Equal(new[] { "MainQuest_001" }, Player.meta.questsCompleted);
		Assert.Equal(1, Quests.GetMainQuestsCompletedCount());
		Assert.Equal(0, Quests.GetSideQuestsCompletedCount());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SideQuestPausesMainQuest_GotoTriggersSwitch_MainResumesWhenItCompletes()
	{
		using var game = new GameFixture().NewGame();
		ToGotoVillage(game);
		var events = GameFixture.Record<QuestEvent>();

		game.Publish("TownAction START_QUEST questId=lost_kitten");
		game.Step(0.5f);
		// While a side quest runs, GetCurrentQuest returns it instead of the main quest, and the
		// main quest's goto_village trigger is hidden.
		Assert.True(Player.quest.isOnSideQuest.Value);
		Assert.Same(Player.quest.currentSideQuest, Quests.GetCurrentQuest());
		Assert.False(On(game, "Triggers/goto_village"));
		game.CloseMessage();
		Assert.True(On(game, "QuestObjects/kitten"));
		Assert.True(On(game, "Triggers/goto_lake"));
		Assert.True(On(game, "QuestObjects/npc_guide"));

		game.Enter("goto_lake");
		Assert.False(On(game, "Triggers/goto_lake"));
		Assert.False(On(game, "QuestObjects/kitten"));
		game.CloseMessage();
		// The side quest's 30 gold is paid when its message closes, before the animation ends. The
		// main quest has paid nothing yet, so the total is exactly 30.
		Assert.Equal(30, Player.currency.gold.Value);
		// Until the animation ends the main quest stays paused.
		Assert.False(On(game, "Triggers/goto_village"));

		game.Publish("QuestEvent QUEST_COMPLETE_ANIM_END");
		game.Step(0.5f);
		Assert.False(Player.quest.isOnSideQuest.Value);
		Assert.Null(Player.quest.currentSideQuest);
		Assert.True(On(game, "Triggers/goto_village"));
		// The paused main quest resumes at the same block, index 2, and the next goto_village
		// entry moves it to 3.
		Assert.Equal(2, Player.quest.currentMainQuest.index);
		Assert.DoesNotContain(events, e => e.type == QuestEvent.EventType.QUEST_COMPLETE && e.questId != "lost_kitten");
		Assert.Equal(1, Quests.GetSideQuestsCompletedCount());
		Assert.Equal(0, Quests.GetMainQuestsCompletedCount());

		game.Enter("goto_village");
		Assert.Equal(3, Player.quest.currentMainQuest.index);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AbandonedSideQuest_HidesItsObjects_PaysNothing_ResumesMainQuest()
	{
		using var game = new GameFixture().NewGame();
		ToGotoVillage(game);
		var events = GameFixture.Record<QuestEvent>();
		game.Publish("TownAction START_QUEST questId=lost_kitten");
		game.CloseMessage();
		Assert.True(On(game, "QuestObjects/kitten"));

		// The town's quest board confirms the abandon.
		Quests.AbandonSideQuest();
		game.Step(1);
		Assert.False(On(game, "QuestObjects/kitten"));
		Assert.False(On(game, "Triggers/goto_lake"));
		Assert.False(Player.quest.isOnSideQuest.Value);
		Assert.Null(Player.quest.currentSideQuest);
		Assert.False(Quests.GetQuest("lost_kitten").isComplete);
		Assert.Equal(0, Quests.GetQuest("lost_kitten").index);
		Assert.DoesNotContain(events, e => e.type == QuestEvent.EventType.QUEST_COMPLETE);
		Assert.Equal(0, Player.currency.gold.Value);

		Assert.True(On(game, "QuestObjects/npc_guide"));
		Assert.True(On(game, "Triggers/goto_village"));
		game.Enter("goto_village");
		Assert.Equal(3, Player.quest.currentMainQuest.index);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AfterDeath_BlocksDoNotAdvance_SavedQuestIsReloadedAndItsBlockRestarted()
	{
		using var game = new GameFixture().NewGame();
		ToGotoVillage(game);
		// A quest taken and abandoned at a town saves the main quest at its objective.
		game.Publish("TownAction START_QUEST questId=lost_kitten");
		// The quest is started and abandoned with no frame in between. The test expects the save
		// written here to hold the main quest at index 2, which Continue reloads below.
		Quests.AbandonSideQuest();
		game.Step(1);

		// Boot resets the engine on the same data folder, so Continue loads the file saved above.
		game.Boot();
		game.Click("Title/Menu/Content/Normal/Continue");
		game.Step(2);
		Assert.Equal(2, Player.quest.currentMainQuest.index);
		Assert.True(On(game, "QuestObjects/npc_guide"));
		Assert.True(On(game, "Triggers/goto_village"));

		game.Publish("CombatEvent END loser=Game/Player");
		Host.Send("Game/Player", "OnDeathAnimationEnd");
		// After the death the cat is dead, and entering the trigger hides it without advancing the
		// index.
		game.Enter("goto_village");
		Assert.Equal(2, Player.quest.currentMainQuest.index);
		Assert.False(On(game, "Triggers/goto_village"));

		// The death panel closes: the quest is reset and the save reloaded, then the cat wakes.
		game.Publish("PanelSystemEvent HIDDEN");
		game.Step(1);
		// Between the reload and the wake, the guide stays hidden. OnWakeAnimationEnd brings back
		// both the guide and the trigger, and entering the trigger now advances the quest to 3.
		Assert.False(On(game, "QuestObjects/npc_guide"));
		Host.Send("Game/Player", "OnWakeAnimationEnd");
		game.Step(0.5f);
		Assert.True(On(game, "QuestObjects/npc_guide"));
		Assert.True(On(game, "Triggers/goto_village"));
		game.Enter("goto_village");
		Assert.Equal(3, Player.quest.currentMainQuest.index);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void LastMainQuest_EmptyNextPublishesQuestlineComplete()
	{
		using var game = new GameFixture().NewGame();
		var events = GameFixture.Record<QuestEvent>();
		var last = Quests.GetQuest("MainQuest_012");
		// An empty next quest is the case under test: the questline has nothing after this quest.
		Assert.Equal("", last.reward.next);
		// As a save at the last block loads: placed, then restarted.
		last.SetIndex(last.sequence.Length - 1, -1);
		Player.quest.currentMainQuest = last;
		Quests.RestartQuest();
		game.Step(0.5f);
		Assert.True(last.isComplete);
		Assert.DoesNotContain(events, e => e.type == QuestEvent.EventType.QUESTLINE_COMPLETE);

		// No Step follows this publish, so QUESTLINE_COMPLETE must be raised while the event is
		// handled. The current main quest stays on the last quest, and its reward brings gold to
		// 500.
		game.Publish("QuestEvent QUEST_COMPLETE_ANIM_END");
		Assert.Single(events, e => e.type == QuestEvent.EventType.QUESTLINE_COMPLETE);
		Assert.Same(last, Player.quest.currentMainQuest);
		Assert.Equal(500, Player.currency.gold.Value);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void WatersOne_StopsAtTheSignatureCheck()
	{
		using var game = new GameFixture().NewGame();
		game.Publish("TownAction START_QUEST questId=waters_one");
		game.CloseMessage();
		// After the first message closes, the game asks the engine to quit, and the quest never
		// leaves index 0.
		Assert.True(Engine.QuitRequested);
		Assert.Equal(0, Quests.GetQuest("waters_one").index);
	}

	[Fact]
	public void LevelOneModifier_WithholdsQuestXpButPaysGold()
	{
		using var game = new GameFixture();
		// The bonus game panel confirms a run with the LevelOne modifier.
		Game.instance.mewManager.StartMewGame(MewGameModifiers.LevelOne);
		game.Find("Title").GetComponent<Title>().StartGame(true);
		game.Step(2);
		Assert.Equal("MainQuest_001_Mew", Player.quest.currentMainQuest.id);
		game.CloseMessage();
		game.Enter("goto_village");
		game.Publish("EnemySpawnerEvent CLEARED spawner=Spawners/spawner_wolves");
		game.CloseMessage();
		Assert.True(Player.quest.currentMainQuest.isComplete);
		Assert.Equal(50, Player.currency.gold.Value);
		// The gold matches the 50 of a normal run, while the level stays 1 and the XP stays 0: the
		// modifier withholds only the XP.
		Assert.Equal(1, Player.progression.level.Value);
		Assert.Equal(0, Player.progression.xp.Value);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TriggerIdsAreSharedAcrossLoadedScenes_ADuplicateStopsTheRestOfItsScene()
	{
		using var game = new GameFixture();
		Engine.RegisterScene("Subscene_Cellar", () => {
			var triggers = new GameObject("Triggers");
			GameTrigger Trigger(string id)
			{
				var go = new GameObject(id);
				go.transform.SetParent(triggers.transform);
				go.AddComponent<BoxCollider2D>();
				var t = go.AddComponent<ObjectiveTrigger>();
				t.triggerId = id;
				return t;
			}
			var settings = new GameObject("SceneSettings") { tag = "SceneSettings" };
			// The cellar's triggers are registered in the order cellar, goto_village, attic.
			// goto_village repeats an id already registered by the world map.
			settings.AddComponent<SceneInfo>().gameTriggers = new[] { Trigger("cellar"), Trigger("goto_village"), Trigger("attic") };
		});
		game.NewGame();
		var village = Quests.GetTrigger("goto_village");

		Game.instance.worldmapManager.EnterSubscene("Subscene_Cellar", null);
		game.Step(2);
		Assert.Equal("Subscene_Cellar", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		// The duplicate is logged as an error and registration stops there. cellar, before it, is
		// found. goto_village still gives the world map's trigger. attic, after it, is never
		// registered.
		Assert.Contains(Engine.Errors, e => e.Contains("goto_village"));
		Assert.NotNull(Quests.GetTrigger("cellar"));
		Assert.Same(village, Quests.GetTrigger("goto_village"));
		Assert.Null(Quests.GetTrigger("attic"));
	}
}
