/*
 * Tests for the world-map HUD, driven through a WorldMap fixture. Enter and Host.Trigger set
 * triggers off, and Press or Click publishes actions, which are recorded as strings in w.Events.
 * Publish injects events, and Step advances time so that fades and transitions can finish. The
 * tests flip reactive values on Game.instance.gameData directly and watch the buttons and HUD
 * groups respond. Engine.Errors collects logged errors, and some tests check that it is empty or
 * holds a set count.
 */
using System.Linq;
using CatQuest.UI;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class J13_WorldMapHudTests
{
	const string Hud = "Game/GUI/HUD/";

	/// <summary>
	/// Every test runs against the one live game instance that the fixture sets up, so the writes
	/// made through Data are seen by the HUD code under test.
	/// </summary>
	static GameData Data => Game.instance.gameData;

	/// <summary>
	/// Takes the first TextMeshProUGUI under the button, which holds its level, cost or MAX text.
	/// </summary>
	static string Label(WorldButton b) => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text;

	[Fact]
	public void J13_WorldMapHud()
	{
		using var w = new WorldMap();
		w.Enter("cave_001");
		Assert.Equal(new[] { "cave_001" }, w.Shown());
		var cave = w.Button("cave_001");
		Assert.Equal("UI_enter_button", cave.button.image.sprite.name);
		Assert.Equal("Lv. 5", Label(cave));
		// "#0" is the first child of the Buttons container. The action is published on the click,
		// and the half-second step lets the button go before Shown is checked.
		w.Click(WorldMap.Buttons + "/#0/Button");
		w.Step(0.5f);
		Assert.Contains("CaveAction ENTER caveId=Cave_001", w.Events);
		Assert.Empty(w.Shown());

		// Flying, once a part of the game unlocks it.
		Assert.False(w.Find(Hud + "BottomLeft/Flying").activeSelf);
		// Setting the unlock value makes the Flying button, inactive until now, clickable.
		Data.player.meta.unlocks.Value = Unlockables.Flying;
		w.Click(Hud + "BottomLeft/Flying");
		Assert.Contains("PlayerAction TOGGLE_FLYING", w.Events);

		// The minimap opens: the world UI and the buttons fade away, and come back when it closes.
		w.Publish("PlayerAction OPEN_MINIMAP");
		// The 0.6 s step outlasts the fade, so the groups end up switched off rather than only
		// transparent.
		w.Step(0.6f);
		Assert.False(w.Find(Hud + "TopRight").activeSelf);
		Assert.False(w.Find(WorldMap.Buttons).activeSelf);
		w.Publish("PlayerAction CLOSE_MINIMAP");
		w.Step(0.6f);
		Assert.Equal(1f, w.Find(Hud + "TopRight").GetComponent<CanvasGroup>().alpha);
		Assert.Equal(1f, w.Find(Hud + "CombatGroup").GetComponent<CanvasGroup>().alpha);
		Assert.True(w.Find(WorldMap.Buttons).activeSelf);
		// The whole flow, fades included, must log no error.
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void OneButtonPerEnteredTrigger_ExitClearsIt_ExitWithNoTriggerClearsAll()
	{
		using var w = new WorldMap();
		w.Enter("chest_001");
		w.Enter("town_village");
		// Entering a second trigger replaces the first button, so only the newest is shown;
		// entering the same trigger again adds no duplicate.
		Assert.Equal(new[] { "town_village" }, w.Shown());
		w.Enter("town_village");
		Assert.Equal(new[] { "town_village" }, w.Shown());

		// Only the player sets triggers off, not an enemy's body.
		var wolf = new GameObject("wolf").AddComponent<CircleCollider2D>();
		// The wolf's collider is not the player's, so the ENTER count stays at the single one from
		// the Enter call above.
		w.Find("Triggers/chest_001").SendMessage("OnTriggerEnter2D", wolf);
		Assert.Equal(1, w.Count("WorldMapTriggerEvent ENTER trigger=chest_001"));

		// Leaving an earlier trigger leaves the newest button; leaving the newest hides it for good.
		w.Enter("chest_001", exit: true);
		Assert.Equal(new[] { "town_village" }, w.Shown());
		w.Enter("town_village", exit: true);
		Assert.Empty(w.Shown());
		// With no button shown, a press publishes nothing.
		w.Press();
		Assert.Equal(0, w.Count("TownAction ENTER townId=village"));

		Host.Trigger("Triggers/chest_001");
		Host.Trigger("Triggers/town_village");
		// Entered through Host.Trigger, both buttons stay shown, unlike the two Enter calls above.
		// An EXIT event that names no trigger then clears them all.
		Assert.Equal(2, w.Shown().Length);
		w.Publish("WorldMapTriggerEvent EXIT");
		Assert.Empty(w.Shown());
		w.Press();
		Assert.DoesNotContain(w.Events, e => e.StartsWith("TriggerAction"));
	}

	[Fact]
	public void PressPublishesTheActionOfItsTriggerKind()
	{
		using var w = new WorldMap();
		// Each trigger is paired with the action its press must publish. A null action means no
		// action is expected, and the press logs exactly one error.
		foreach (var (trigger, action) in new[] { ("town_village", "TownAction ENTER townId=village"), ("cave_001", "CaveAction ENTER caveId=Cave_001"),
			("CaveExitTrigger", "CaveAction EXIT"), ("chest_001", "ChestAction INSPECT trigger=chest_001"), ("catnap_shrine", "PlayerAction CATNAP"),
			("altar_fireball", "SkillAction VIEW skill=Skill"), ("signpost", "MessageEvent INSPECTED trigger=signpost"), ("kitcat", "KitCatAction ENTER"),
			("temple_heal", "TempleAction ENTER trigger=temple_heal"), ("KitCatNpcTrigger", null), ("MewGameEndExitTrigger", "MewGameEvent ExitEndScene") })
		{
			// Triggers whose names end in "Trigger" are built here: an object under Triggers with
			// a BoxCollider2D and the component whose type in Game's assembly has that same name.
			if (trigger.EndsWith("Trigger"))
			{
				var go = Scenes.Obj(trigger, w.Find("Triggers"));
				go.AddComponent<BoxCollider2D>();
				go.AddComponent(typeof(Game).Assembly.GetType(trigger));
			}
			// The events and errors are cleared on every pass, so each press is counted on its
			// own.
			w.Events.Clear();
			Engine.Errors.Clear();
			w.Enter(trigger);
			w.Press();
			// A press always publishes TriggerAction Enter first, then the kind's own action. The
			// Where drops the null of an action-less kind.
			var published = new[] { "TriggerAction Enter trigger=" + trigger, action }.Where(e => e != null);
			Assert.Equal(published, w.Events.Where(e => e.StartsWith("TriggerAction") || e == action));
			Assert.Equal(action == null ? 1 : 0, Engine.Errors.Count);
			// A catnap also stores the shrine's checkpoint, here (2, -8).
			if (trigger == "catnap_shrine")
				Assert.Equal(new Vector3(2, -8), Data.player.worldmap.lastCheckpoint.Value);
		}
	}

	[Fact]
	public void ArcaneAltarsAndKitCatChestsKeepTheirButton()
	{
		using var w = new WorldMap();
		w.Enter("altar_fireball");
		Assert.Equal("UI_buy_button", w.Button("altar_fireball").button.image.sprite.name);
		Assert.Equal("100", Label(w.Button("altar_fireball")));
		// Two presses give two VIEW actions, and the button stays.
		w.Press();
		w.Press();
		Assert.Equal(2, w.Events.Count(e => e.StartsWith("SkillAction VIEW")));
		Assert.Equal(new[] { "altar_fireball" }, w.Shown());

		// A skill at its top level: the altar shows MAX and opens nothing.
		var skill = Game.instance.skillManager.GetSkill("fireball");
		skill.level = skill.data.maxLevel;
		// After UPGRADED, a skill at max level makes the label MAX and the button
		// non-interactable, and the count of VIEW actions stays at 2.
		w.Publish("SkillEvent UPGRADED");
		Assert.Equal("MAX", Label(w.Button("altar_fireball")));
		Assert.False(w.Button("altar_fireball").button.interactable);
		w.Press();
		Assert.Equal(2, w.Events.Count(e => e.StartsWith("SkillAction VIEW")));

		// Out in the world a chest is opened once; a gold one wants its key first.
		w.Enter("chest_001");
		w.Press();
		Assert.Empty(w.Shown());
		w.Enter("chest_gold");
		Assert.Equal("UI_no_key_button", w.Button("chest_gold").button.image.sprite.name);

		// In KitCat's shop (pushed as the shop's part does) chests are bought again and again.
		Game.instance.sceneManager.PushScene("KitCat");
		// The two-second step lets the pushed scene finish loading before its chests are entered.
		w.Step(2);
		w.Enter("kitcat_chest_gold");
		var chest = w.Button("kitcat_chest_gold");
		Assert.Equal("UI_buy_button", chest.button.image.sprite.name);
		// The label shows the chest manager's price for a gold chest.
		Assert.Equal(Game.instance.chestManager.GetChestCost(ChestType.Gold).ToString(), Label(chest));
		w.Press();
		w.Press();
		Assert.Equal(2, w.Count("ChestAction INSPECT trigger=kitcat_chest_gold"));
		Assert.Equal(new[] { "kitcat_chest_gold" }, w.Shown());
	}

	[Fact]
	public void PressIgnoredInCombat_WithTriggersOff_OverTheMinimap_AndForGoodInATransition()
	{
		using var w = new WorldMap();
		w.Enter("town_village");
		var town = w.Button("town_village");
		Data.player.combat.isInCombat.Value = true;
		// Combat disables the button and swaps in the "not" sprite, and both come back when combat
		// ends.
		Assert.False(town.button.interactable);
		Assert.Equal("UI_enter_not_button", town.button.image.sprite.name);
		w.Press();
		Data.player.combat.isInCombat.Value = false;
		Assert.True(town.button.interactable);
		// Three presses are blocked in turn: in combat, with the Triggers feature disabled, and
		// with the minimap open. Only the fourth, with all three cleared, publishes the single
		// ENTER.
		Game.instance.DisableFeatureControl(FeatureControls.Triggers);
		w.Press();
		Game.instance.ResetFeatureControl(FeatureControls.Triggers);
		Data.system.IsMinimapOpened = true;
		w.Press();
		Data.system.IsMinimapOpened = false;
		Assert.Equal(0, w.Count("TownAction ENTER townId=village"));
		w.Press();
		Assert.Equal(1, w.Count("TownAction ENTER townId=village"));

		w.Enter("cave_001");
		// The pushed scene starts a transition. Presses both during it and two seconds later
		// publish no CaveAction.
		Game.instance.sceneManager.PushScene("Cave_001");
		w.Press();
		w.Step(2);
		w.Press();
		Assert.DoesNotContain(w.Events, e => e.StartsWith("CaveAction"));
	}

	[Fact]
	public void XpPassingALevel_ShowsOldLevel_FillsBar_ThenNewLevelAndStatGains()
	{
		using var w = new WorldMap();
		var progression = Data.player.progression;
		var level = w.Text(Hud + "LevelEmblem/Level");
		var bar = w.Text(Hud + "LevelUp/LevelBar/Text");
		// An XP gain that stays within the level only updates the bar text and leaves lastLevel at
		// 1.
		progression.xp.Value += 5;
		w.Step(0.5f);
		Assert.Equal("5", bar.text);
		Assert.Equal(1, progression.lastLevel);

		// Adding exactly the XP level 1 needs crosses into level 2 and leaves 5 over, which the
		// bar shows once the animation ends.
		progression.xp.Value += Formula.ExpToNextLevel(1);
		w.Step(0.5f);
		Assert.Equal("1", level.text);
		Assert.Equal("1", bar.text);
		// Half a second in, the old level is still shown and the foreground is 100 wide, a full
		// bar (the last argument compares to one decimal).
		Assert.Equal(100f, ((RectTransform)w.Find(Hud + "LevelUp/LevelBar/Foreground").transform).sizeDelta.x, 1);
		w.Step(0.5f);
		Assert.Equal("2", level.text);
		w.Step(1.5f);
		Assert.Equal("5", bar.text);
		Assert.Equal(new[] { "+10", "+1", "+1" }, new[] { "Hp", "Attack", "Magic" }.Select(s => w.Text(Hud + "LevelStats/" + s + "/Text").text));
		// lastLevel catches up only after the level-up animation has shown the stat gains.
		Assert.Equal(2, progression.lastLevel);
		w.Step(4);
		// Four seconds later, the level-up group has faded out and the stats are switched off.
		Assert.Equal(0f, w.Find(Hud + "LevelUp").GetComponent<CanvasGroup>().alpha);
		Assert.False(w.Find(Hud + "LevelStats").activeSelf);
	}

	[Fact]
	public void WorldUiHiddenWhileAModalIsOpen()
	{
		using var w = new WorldMap();
		// These are the five world-UI groups that a modal hides.
		var groups = new[] { "TopLeft", "TopRight", "BottomLeft", "BottomRight", "BottomMiddle" }.Select(g => w.Find(Hud + g)).ToArray();
		w.Publish("SystemEvent MODAL_WINDOW_OPENED");
		w.Step(0.5f);
		Assert.All(groups, g => Assert.False(g.activeSelf));
		w.Publish("SystemEvent MODAL_WINDOW_CLOSED");
		w.Step(0.5f);
		Assert.All(groups, g => Assert.True(g.activeSelf && g.GetComponent<CanvasGroup>().alpha == 1 && g.GetComponent<CanvasGroup>().interactable));

		// While a quest keeps the inventory shut, closing a modal brings nothing back.
		w.Publish("SystemEvent MODAL_WINDOW_OPENED");
		// The inventory lock is set while the modal is open, so the close that follows leaves
		// every group off.
		Data.system.CanOpenInventory = false;
		w.Publish("SystemEvent MODAL_WINDOW_CLOSED");
		w.Step(0.5f);
		Assert.All(groups, g => Assert.False(g.activeSelf));
	}

	[Fact]
	public void ObjectiveTracker_InTheViewBandOrOnTheEdge_GoneAtObjectiveEndAndReset()
	{
		using var w = new WorldMap();
		w.CloseMessage(2);
		// Closing the messages starts the main quest's first objective, which spawns a tracker
		// clone.
		Assert.Contains("QuestEvent OBJECTIVE_START questId=MainQuest_001 block=ObjectiveBlock triggerId=goto_village", w.Events);
		var tracker = (RectTransform)w.Find(Hud + "ObjectiveTrackers/ObjectiveTracker(Clone)").transform;
		Assert.True(tracker.gameObject.activeSelf);
		// Off screen (the camera on the player at 0,0; the village at 6,-6): on the inner edge, towards it.
		Assert.Equal(new Vector2(405, -405), tracker.anchoredPosition);
		Assert.Equal(45f, tracker.localRotation.eulerAngles.z, 1);

		// With the camera at 6,-3, the village lies 3 units straight below, inside the view band.
		// The tracker then sits at (0, -324) with no rotation.
		Game.instance.worldCamera.transform.position = new Vector3(6, -3, -10);
		w.Step(0.6f);
		Assert.Equal(new Vector2(0, -324), tracker.anchoredPosition);
		Assert.Equal(0f, tracker.localRotation.eulerAngles.z, 1);
		// Below the band kept free at the bottom it counts as off screen again.
		w.Find("Game/GUI/HUD").GetComponent<WorldMapHUD>().objectiveTrackerOffset = 324;
		w.Step(0.6f);
		Assert.Equal(45f, tracker.localRotation.eulerAngles.z, 1);

		w.Enter("goto_village");
		Assert.Contains("QuestEvent OBJECTIVE_END questId=MainQuest_001 block=ObjectiveBlock triggerId=goto_village", w.Events);
		// After the objective ends, one Image is left under the trackers' parent until a RESET
		// event clears it.
		Assert.Single(tracker.parent.GetComponentsInChildren<Image>());
		w.Publish("SystemEvent RESET");
		w.Step(0.5f);
		Assert.Empty(tracker.parent.GetComponentsInChildren<Image>());
	}

	[Fact]
	public void ADestroyedButton_NoLongerFollowsPauseCombatOrSkills()
	{
		using var w = new WorldMap();
		w.Enter("altar_fireball");
		var altar = w.Button("altar_fireball");
		var group = altar.GetComponent<CanvasGroup>();
		// The fixture keeps references to the button's components. The 0.1 s step lets the destroy
		// happen, after which pause, combat and skill changes must leave those components
		// untouched.
		Object.Destroy(altar.gameObject);
		w.Step(0.1f);

		Data.system.IsPaused.Value = true;
		Assert.True(group.interactable);
		Data.system.IsPaused.Value = false;
		Data.player.combat.isInCombat.Value = true;
		Assert.True(altar.button.interactable);
		Data.player.combat.isInCombat.Value = false;
		var skill = Game.instance.skillManager.GetSkill("fireball");
		skill.level = skill.data.maxLevel;
		w.Publish("SkillEvent UPGRADED");
		Assert.Equal("100", Label(altar));
	}
}
