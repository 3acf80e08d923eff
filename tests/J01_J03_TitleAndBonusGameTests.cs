/*
 * Drives the title menu and the bonus game through a GameFixture. The fixture boots the game and
 * advances engine time with Step, Host feeds in keys, clicks, triggers and stream events, and the
 * tests then check UI object paths, game data, the active scene and Engine.Errors. The helpers at
 * the top are shared by every test: Highlighted reads which entry is drawn in gold, OpenBonusPanel
 * and StartBonusGame chain the unlock, page flip and clicks in the order the menu needs, and
 * WriteSave writes a file shaped like the game's own. Most tests end by asserting Engine.Errors is
 * empty, so any error logged along the way fails them.
 */
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// J01 title menu, J02 bonus game setup, J03 bonus game rules.
public class J01_J03_TitleAndBonusGameTests
{
	/// <summary>
	/// Paths are built by concatenation, so Normal is "Title/Menu/Content/Normal/" and Panel is
	/// "Title/MewGamePanel/Scale/". An entry path is one of these plus a name from Entries.
	/// </summary>
	const string Menu = "Title/Menu/", Normal = Menu + "Content/Normal/", Mew = Menu + "Content/Mew/", Panel = "Title/MewGamePanel/Scale/";
	/// <summary>
	/// The middle entry sits between the other two in the key tests: Right from NewGame, with
	/// Continue greyed, lands on Settings.
	/// </summary>
	static readonly string[] Entries = { "NewGame", "Continue", "Settings" };

	// The entry drawn in the highlight colour on the page shown (the paw shows on the bonus page).
	static string Highlighted(GameFixture game)
	{
		// Steps 0.3 s first so the menu has run its frames after the last key before the colours
		// are read.
		game.Step(0.3f);
		// The paw counts as shown when its alpha is above 0.5, and that alone decides which page's
		// entries are compared.
		var page = game.Find(Menu + "Paw").GetComponent<UnityEngine.UI.Image>().color.a > 0.5f ? Mew : Normal;
		var gold = Game.instance.staticGameData.values.typography.goldTextColor;
		// Compares exactly against the gold colour from static data. With no gold entry,
		// SingleOrDefault gives null and the result is just the page path, for example
		// "Title/Menu/Content/Normal/", which fails any assert against a full entry path. Two gold
		// entries throw.
		return page + Entries.SingleOrDefault(e => game.Text(page + e).color == gold);
	}

	static ModifierScrollListItem[] Modifiers(GameFixture game)
		=> game.Find(Panel + "List/Viewport/Content").GetComponentsInChildren<ModifierScrollListItem>();

	static GameObject ItemPanel(ModifierScrollListItem item) => item.transform.Find("Panel").gameObject;

	static void OpenBonusPanel(GameFixture game)
	{
		// Unlocking comes first, since the Mew content is inactive before it (J01 checks it is
		// off, Menu_WrapsToTheOtherPage checks it is on after the unlock).
		Game.instance.UnlockMewGame();
		game.Click(Menu + "RightArrow");
		game.Step(1);
		game.Click(Mew + "NewGame");
		game.Step(1);
	}

	// The bonus game started from the panel with the modifier item ticked.
	static void StartBonusGame(GameFixture game, string item)
	{
		OpenBonusPanel(game);
		// Clicking the item's inner Panel object ticks it. Callers pass "ModifierItem(Clone)" for
		// the first item, Nine Lives, or "#1", which the test using it shows reaches Furry
		// Armored.
		game.Click(Panel + "List/Viewport/Content/" + item + "/Panel");
		game.Click(Panel + "Start");
		// Start opens a confirmation window (see J02) and Return accepts it; the two seconds cover
		// the change to the world map.
		Host.Key(KeyCode.Return);
		game.Step(2);
	}

	// A save file as the game writes it: the current save object with the given changes.
	static void WriteSave(string name, System.Action<SaveObject> change)
	{
		// The JSON round trip makes a separate instance, so change edits the copy and not the
		// object the save manager returned.
		var so = JsonUtility.FromJson<SaveObject>(JsonUtility.ToJson(Game.instance.saveManager.GetCurrentSaveObject()));
		change(so);
		SaveUtil.Save(name, so);
	}

	static void Die(GameFixture game)
	{
		// A player death as the game receives it: combat ends with the player as loser, then the
		// death animation's end message, then the hidden panel. Each Step lets the reactions to
		// the step before run.
		game.Publish("CombatEvent END loser=Game/Player");
		game.Step(1);
		Host.Send("Game/Player", "OnDeathAnimationEnd");
		game.Publish("PanelSystemEvent HIDDEN");
		game.Step(1);
	}

	[Fact]
	public void J01_TitleMenu()
	{
		using var game = new GameFixture();
		var actions = GameFixture.Record<PlayerAction>();
		// With no save, the normal Continue is drawn grey, and with the bonus game locked the Mew
		// page is inactive.
		Assert.Equal(Color.gray, game.Text(Normal + "Continue").color);
		Assert.False(game.Find(Menu + "Content/Mew").activeSelf);
		// A first key puts the focus on new game (no save); right skips the greyed continue.
		Host.Key(KeyCode.RightArrow);
		Assert.Equal(Normal + "Settings", Highlighted(game));
		Host.Key(KeyCode.LeftArrow);
		Assert.Equal(Normal + "NewGame", Highlighted(game));
		// Q flips pages; with the bonus game locked there is no other page, so the focus stays on
		// NewGame.
		Host.Key(KeyCode.Q);
		Assert.Equal(Normal + "NewGame", Highlighted(game));
		Host.Key(KeyCode.RightArrow);
		// Right lands on Settings, and Return on it is expected to publish the pause action.
		Host.Key(KeyCode.Return);
		Assert.Contains(actions, a => a.type == PlayerAction.ActionType.UI_SYSTEM_PAUSE);

		// Clicking the grey Continue does nothing: the title stays and the game is not marked
		// started.
		game.Click(Normal + "Continue");
		game.Step(1);
		Assert.NotNull(game.Find("Title"));
		Assert.False(Game.instance.gameData.system.GameStarted);

		OpenBonusPanel(game);
		Assert.True(game.Find("Title/MewGamePanel").activeSelf);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Menu_WrapsToTheOtherPage()
	{
		using var game = new GameFixture();
		Game.instance.UnlockMewGame();
		Assert.True(game.Find(Menu + "Content/Mew").activeSelf);
		// The first Right lands on Settings as in J01. The second wraps past the end of the normal
		// row to the first Mew entry, and Left wraps back.
		Host.Key(KeyCode.RightArrow);
		Host.Key(KeyCode.RightArrow);
		Assert.Equal(Mew + "NewGame", Highlighted(game));
		Host.Key(KeyCode.LeftArrow);
		Assert.Equal(Normal + "Settings", Highlighted(game));
		// E flips to the other page but keeps the column, so Normal Settings becomes Mew Settings.
		Host.Key(KeyCode.E);
		Assert.Equal(Mew + "Settings", Highlighted(game));
	}

	[Fact]
	public void Menu_WithSaves_ContinueIsSelectable_PageFlipLeavesAContinueWithoutSave_BonusContinueAddsToPlayTime()
	{
		using var game = new GameFixture();
		// An unchanged copy of the fresh save; Boot then rebuilds the title with this file
		// present, which makes the normal Continue reachable.
		WriteSave(SaveManager.SAVE_FILE_NAME, so => { });
		game.Boot();
		Game.instance.UnlockMewGame();
		Host.Key(KeyCode.RightArrow);
		Host.Key(KeyCode.LeftArrow);
		Assert.Equal(Normal + "Continue", Highlighted(game));
		// No bonus save: the flip either way moves the focus off the bonus page's greyed continue.
		Host.Key(KeyCode.Q);
		Assert.Equal(Mew + "NewGame", Highlighted(game));
		Host.Key(KeyCode.Q);
		Host.Key(KeyCode.RightArrow);
		Assert.Equal(Normal + "Continue", Highlighted(game));
		Host.Key(KeyCode.E);
		Assert.Equal(Mew + "NewGame", Highlighted(game));
		Host.Key(KeyCode.E);
		Host.Key(KeyCode.RightArrow);

		// The bonus save is written while the title is already up. The asserts that follow show
		// the Mew Continue becomes reachable without another Boot.
		WriteSave(SaveManager.MEW_SAVE_FILE_NAME, so => {
			so.mainQuestId = "MainQuest_001_Mew";
			// The continued run should keep 4 lives and build on 120 s of play time.
			so.mew = new MewSaveObject { isMewGame = true, modifiers = (int)MewGameModifiers.NineLives, livesLeft = 4, timePlayed = 120 };
		});
		Assert.Equal(Normal + "Continue", Highlighted(game));
		Host.Key(KeyCode.E);
		Assert.Equal(Mew + "Continue", Highlighted(game));
		Host.Key(KeyCode.Return);
		game.Step(2);
		var mew = Game.instance.gameData.mew;
		Assert.Equal(GardaroConstants.MainWorldMap, SceneManager.GetActiveScene().name);
		Assert.True(mew.isMewGame);
		Assert.Equal(4, mew.livesLeft.Value);
		game.Step(3);
		// Five seconds are stepped after Return (2 + 3). The range 120 + 1.5 to 120 + 4.5
		// therefore expects less than the full 5 s to be counted.
		Assert.InRange(mew.timePlayed.Value, 121.5f, 124.5f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Menu_BonusSaveOnly_PageFlipLeavesTheGreyedNormalContinue()
	{
		using var game = new GameFixture();
		WriteSave(SaveManager.MEW_SAVE_FILE_NAME, so => {
			so.mainQuestId = "MainQuest_001_Mew";
			so.mew = new MewSaveObject { isMewGame = true, modifiers = (int)MewGameModifiers.NineLives, livesLeft = 4 };
		});
		game.Boot();
		Game.instance.UnlockMewGame();
		// Runs the same check with each flip key, so E and Q must both leave the Mew Continue the
		// same way.
		foreach (var flip in new[] { KeyCode.E, KeyCode.Q })
		{
			// E goes to the Mew page from wherever the previous pass ended. Right then moves to
			// its Continue, which this bonus save makes selectable.
			Host.Key(KeyCode.E);
			Host.Key(KeyCode.RightArrow);
			Assert.Equal(Mew + "Continue", Highlighted(game));
			Host.Key(flip);
			// The normal Continue is grey because there is no normal save, so the flip lands on
			// NewGame instead of keeping the column.
			Assert.Equal(Normal + "NewGame", Highlighted(game));
		}
	}

	/// <summary>
	/// toggles are the indices of modifier items, clicked in order, so repeating an index unticks
	/// it: { 3, 3 } ends with nothing ticked. itemId is the EquipData id expected as the reward,
	/// with 0 meaning "No reward".
	/// </summary>
	[Theory]
	[InlineData(new[] { 0 }, 72)]
	[InlineData(new[] { 0, 2 }, 71)]
	[InlineData(new[] { 0, 2, 3, 4 }, 70)]
	[InlineData(new[] { 1, 0 }, 0)]
	[InlineData(new[] { 3, 3 }, 0)]
	public void BonusPanel_RewardByNumberOfModifiers(int[] toggles, int itemId)
	{
		using var game = new GameFixture();
		OpenBonusPanel(game);
		var items = Modifiers(game);
		foreach (int i in toggles)
			ExecuteEvents.Execute(ItemPanel(items[i]), new PointerEventData(null), ExecuteEvents.pointerClickHandler);
		// The count text is checked against the items ticked at the end, not against the number of
		// clicks.
		int count = items.Count(i => i.IsChecked());
		Assert.Equal(itemId == 0 ? "No reward" : CatQuest.Data.Static.EquipData.Get(itemId).name, game.Text(Panel + "RewardName").text);
		// The count keeps its rich-text size tag, for example "Modifiers x <size=60>1</size>" for
		// one ticked item.
		Assert.Equal("Modifiers x <size=60>" + count + "</size>", game.Text(Panel + "ModifierCount").text);
	}

	[Fact]
	public void J02_BonusGameSetup()
	{
		using var game = new GameFixture();
		OpenBonusPanel(game);
		var items = Modifiers(game);
		Assert.Equal(new[] { "Nine Lives", "Furry Armored", "Level One", "Naked Cat", "Stronger Enemies" },
			items.Select(i => i.transform.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text));
		// vIndex is private, so reflection reads it. Pointer enter on the third item sets it to 2,
		// and pointer exit resets it to -1.
		var vIndex = typeof(MewGamePanel).GetField("vIndex", BindingFlags.Instance | BindingFlags.NonPublic);
		var panel = game.Find("Title/MewGamePanel").GetComponent<MewGamePanel>();
		ExecuteEvents.Execute(ItemPanel(items[2]), new PointerEventData(null), ExecuteEvents.pointerEnterHandler);
		Assert.Equal(2, vIndex.GetValue(panel));
		ExecuteEvents.Execute(ItemPanel(items[2]), new PointerEventData(null), ExecuteEvents.pointerExitHandler);
		Assert.Equal(-1, vIndex.GetValue(panel));

		// Without "#n", the path finds the first clone, Nine Lives, and this click ticks it.
		game.Click(Panel + "List/Viewport/Content/ModifierItem(Clone)/Panel");
		// The menu behind the panel does not hear the keys (here: select new mew game again).
		Host.Key(KeyCode.Return);
		Assert.True(items[0].IsChecked());
		var system = GameFixture.Record<SystemEvent>();
		// Two quick clicks on Start must open the confirmation only once.
		game.Click(Panel + "Start");
		game.Click(Panel + "Start");
		Assert.Single(system, e => e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED);
		// The subtext names the ticked modifier after the question line.
		Assert.Equal("Are you sure?\nNine Lives", game.Text("Title/Confirmation/Subtext").text);
		// Escape closes the window without starting, and Start can open it again.
		Host.Key(KeyCode.Escape);
		Assert.False(game.Find("Title/Confirmation").activeSelf);
		game.Click(Panel + "Start");
		Assert.True(game.Find("Title/Confirmation").activeSelf);
		Host.Key(KeyCode.Return);
		game.Step(2);

		var data = Game.instance.gameData;
		Assert.Equal(GardaroConstants.MainWorldMap, SceneManager.GetActiveScene().name);
		Assert.True(data.mew.isMewGame);
		Assert.Equal(MewGameModifiers.NineLives, data.mew.modifiers);
		// Nine Lives starts the run with 9 lives.
		Assert.Equal(9, data.mew.livesLeft.Value);
		Assert.Equal("MainQuest_001_Mew", data.player.quest.currentMainQuest.id);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void FurryArmored_WithoutANormalSave_StartsAFreshBonusGame()
	{
		using var game = new GameFixture();
		StartBonusGame(game, "#1");
		var data = Game.instance.gameData;
		Assert.True(data.mew.isMewGame);
		Assert.Equal(MewGameModifiers.FurryArmored, data.mew.modifiers);
		Assert.Equal("MainQuest_001_Mew", data.player.quest.currentMainQuest.id);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void J03_BonusGameRules()
	{
		using var game = new GameFixture();
		// The first item is Nine Lives, so the run starts with 9 lives.
		StartBonusGame(game, "ModifierItem(Clone)");
		var mew = Game.instance.gameData.mew;

		Die(game);
		// The wake animation end completes the respawn. One death takes 9 lives to 8, and the Mew
		// save file must hold the same count.
		Host.Send("Game/Player", "OnWakeAnimationEnd");
		game.Step(1);
		Assert.Equal(8, mew.livesLeft.Value);
		Assert.Equal(8, game.Read<SaveObject>(SaveManager.MEW_SAVE_FILE_NAME).mew.livesLeft);

		// The last life: the run ends in the end scene, whose exit leads back to the main menu.
		mew.livesLeft.Value = 1;
		Die(game);
		Assert.Equal(GardaroConstants.MewGameEnd, SceneManager.GetActiveScene().name);
		Assert.False(mew.isComplete.Value);
		Assert.False(Game.instance.player.IsDead);
		game.Step(2);
		// The exit trigger asks for confirmation and Return accepts it. Back on the title, the
		// bonus state and its save are cleared.
		Host.Trigger("Triggers/mewgame_exit");
		Host.Key(KeyCode.Return);
		game.Step(2);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
		Assert.False(mew.isMewGame);
		Assert.Equal(MewGameModifiers.None, mew.modifiers);
		Assert.Equal(0f, mew.timePlayed.Value);
		Assert.False(Game.instance.saveManager.HasSavedMewGame());
		Assert.Empty(Engine.Errors);
	}

	[Theory]
	[InlineData("Continue")]
	[InlineData("NewGame")]
	public void AfterABonusRun_TheGameStartsAsOnAFreshLaunch(string entry)
	{
		using var game = new GameFixture();
		// A normal save at MainQuest_001 exists before the bonus run. The run itself starts the
		// lost_kitten side quest and completes the quest line.
		WriteSave(SaveManager.SAVE_FILE_NAME, so => so.mainQuestId = "MainQuest_001");
		game.Boot();
		OpenBonusPanel(game);
		game.Click(Panel + "Start");
		Host.Key(KeyCode.Return);
		game.Step(2);
		game.CloseMessage();
		game.Publish("TownAction START_QUEST questId=lost_kitten");
		game.CloseMessage();
		game.Enter("goto_lake");
		game.CloseMessage();
		game.Publish("QuestEvent QUEST_COMPLETE_ANIM_END");
		game.Publish("QuestEvent QUESTLINE_COMPLETE");
		game.Step(1.5f);
		Host.Trigger("Triggers/mewgame_exit");
		Host.Key(KeyCode.Return);
		game.Step(2);

		// Both entries must come back to the normal game's state: MainQuest_001, and no side quest
		// completed in the bonus run carried over.
		game.Click(Normal + entry);
		game.Step(2);
		Assert.Equal(GardaroConstants.MainWorldMap, SceneManager.GetActiveScene().name);
		Assert.Equal("MainQuest_001", Game.instance.gameData.player.quest.currentMainQuest.id);
		Assert.Equal(0, Game.instance.questManager.GetSideQuestsCompletedCount());
		Assert.Empty(Engine.Errors);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void QuestLineComplete_EndsTheBonusGame_OrUnlocksIt(bool bonus)
	{
		using var game = new GameFixture();
		var messages = GameFixture.Record<MessageEvent>();
		// bonus true starts a bonus run through the panel with nothing ticked, false starts a
		// normal new game; both then get the same quest-line-complete event.
		if (bonus)
		{
			OpenBonusPanel(game);
			game.Click(Panel + "Start");
			Host.Key(KeyCode.Return);
		}
		else game.Click(Normal + "NewGame");
		game.Step(2);
		game.Publish("QuestEvent QUESTLINE_COMPLETE");
		game.Step(1.5f);
		// In the bonus run, the event ends the run in the end scene with no message. In the normal
		// game it stays on the world map and shows one message. isUnlocked and isFirstUnlocked are
		// true either way.
		Assert.Equal(bonus ? GardaroConstants.MewGameEnd : GardaroConstants.MainWorldMap, SceneManager.GetActiveScene().name);
		Assert.Equal(bonus, Game.instance.gameData.mew.isComplete.Value);
		Assert.Equal(bonus ? 0 : 1, messages.Count);
		Assert.True(Game.instance.gameData.mew.isUnlocked.Value);
		Assert.True(Game.instance.gameData.mew.isFirstUnlocked);
		Assert.Empty(Engine.Errors);
	}
}
