/*
 * Tests for the reward, message, skill, quest-complete and fade panels. Each panel is found by
 * path under Panels and shown through UIPanel.Show before its data is set. GameFixture.Record
 * collects events of a given type in publish order, so clicks and announcements can be checked.
 * Step advances time for fades, and Host.Send delivers animation events by name.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

// The panel system, which the code does not name, shows a panel (UIPanel.Show) and sets its data.
public class J17_RewardPanelsTests
{
	const string P = "Game/GUI/Panels/";

	/// <summary>
	/// Shows the panel first, then returns the requested component from the same object, so SetData
	/// can be called on a panel that is already showing.
	/// </summary>
	static T Show<T>(GameFixture game, string name) where T : Component
	{
		game.Find(P + name).GetComponent<UIPanel>().Show();
		return game.Find(P + name).GetComponent<T>();
	}

	static string T(GameFixture game, string path) => game.Text(P + path).text;

	static bool On(GameFixture game, string path) => game.Find(P + path).activeSelf;

	/// <summary>
	/// The assignment stores the new Equipment in obtained under its id, replacing any earlier one,
	/// and also returns it.
	/// </summary>
	static Equipment Obtain(int id, int level)
		=> Game.instance.gameData.player.equipment.obtained[id] = new Equipment(id, level);

	[Fact]
	public void J17_RewardAndMessagePanels()
	{
		using var game = new GameFixture();
		var actions = GameFixture.Record<PlayerAction>();
		Show<ItemRewardPanel>(game, "ItemReward").SetData(Obtain(5, 1));
		game.Step(0.6f);
		Assert.Equal(("Apprentice Wand", "3"), (T(game, "ItemReward/Name"), T(game, "ItemReward/Mag/Text")));
		Assert.False(On(game, "ItemReward/Def"));
		// A click on the item panel publishes exactly one UI_NEXT.
		game.Click(P + "ItemReward/Panel");
		Assert.Equal(PlayerAction.ActionType.UI_NEXT, Assert.Single(actions).type);
		game.Find(P + "ItemReward").GetComponent<UIPanel>().Hide();
		// Hide followed by 0.3 s switches the panel off.
		game.Step(0.3f);
		Assert.False(On(game, "ItemReward"));

		var reward = Show<RewardPanel>(game, "Reward");
		reward.SetTitle("Chest");
		reward.SetData(120, 0, 3);
		Assert.Equal(("Chest", "120"), (T(game, "Reward/Title"), T(game, "Reward/Gold/Text")));
		// With this data, the Exp row is hidden.
		Assert.False(On(game, "Reward/Exp"));
		game.Click(P + "Reward/Ok");
		// The Ok button publishes UI_YES.
		Assert.Equal(PlayerAction.ActionType.UI_YES, actions[^1].type);

		Show<TextPanel>(game, "Text").SetData("Hello", "World");
		Assert.Equal("World", T(game, "Text/Subtext"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ItemReward_NewItemPlain_LevelUpCountsUpFromPreviousLevel()
	{
		using var game = new GameFixture();
		var typography = Game.instance.staticGameData.values.typography;
		var panel = Show<ItemRewardPanel>(game, "ItemReward");
		panel.SetData(Obtain(4, 3)); // a tunic got at level 3: hp 4, def 2, mag 2, times 1.5
		// 4 × 1.5 gives 6 hp. A newly obtained item is shown at once, in brown.
		Assert.Equal(("6", "3"), (T(game, "ItemReward/Hp/Text"), T(game, "ItemReward/Level")));
		Assert.Equal(typography.brownTextColor, game.Text(P + "ItemReward/Hp/Text").color);

		// An item that was obtained earlier and has levelled up is shown at its previous level, 1,
		// with hp 4 and def 2.
		var tunic = Obtain(4, 1);
		tunic.level.Value = 3;
		panel.SetData(tunic);
		Assert.Equal(("4", "2", "1"), (T(game, "ItemReward/Hp/Text"), T(game, "ItemReward/Def/Text"), T(game, "ItemReward/Level")));
		game.Step(2);
		// Over two seconds the values count up to level 3, 6 hp and 3 def, and the hp text turns
		// green (compared as Color32 to byte precision).
		Assert.Equal(("6", "3", "3"), (T(game, "ItemReward/Hp/Text"), T(game, "ItemReward/Def/Text"), T(game, "ItemReward/Level")));
		Assert.Equal((Color32)typography.mediumGreenTextColor, (Color32)game.Text(P + "ItemReward/Hp/Text").color);
		Assert.False(On(game, "ItemReward/Atk"));
	}

	[Fact]
	public void Gallery_ClicksCountOnceShown_HideAnnouncesAtOnce()
	{
		using var game = new GameFixture();
		var actions = GameFixture.Record<PlayerAction>();
		var events = GameFixture.Record<PanelSystemEvent>();
		var gallery = Show<GalleryPanel>(game, "Gallery");
		bool shown = false, hidden = false;
		gallery.Show(() => shown = true);
		gallery.SetData("map_village", "Welcome\\nhome");
		// SetData turns the literal backslash-n into a real line break.
		Assert.Equal("Welcome\nhome", gallery.caption.text);
		game.Click(P + "Gallery");
		// A click while the panel is still showing publishes nothing. After the 0.3 s show, the
		// callback has run and a click counts once.
		Assert.Empty(actions); // still growing
		game.Step(0.3f);
		Assert.True(shown);
		game.Click(P + "Gallery");
		Assert.Single(actions);

		gallery.Hide(() => hidden = true);
		// Hide announces MESSAGE_HIDDEN at once but runs its callback only after the 0.3 s fade,
		// and a click during the fade adds no action.
		Assert.Equal(PanelSystemEvent.EventType.MESSAGE_HIDDEN, events[^1].type);
		Assert.False(hidden);
		game.Click(P + "Gallery");
		game.Step(0.3f);
		Assert.True(hidden);
		Assert.Single(actions);
		Assert.Equal(2, events.Count);

		// An entry with no caption hides it and is still announced.
		gallery.SetData("map_village", null);
		Assert.False(gallery.caption.gameObject.activeSelf);
		Assert.Equal(PanelSystemEvent.EventType.MESSAGE_SHOWN, events[^1].type);
	}

	[Fact]
	public void SkillAndQuestPanels_FollowTheirAnimationEvents()
	{
		using var game = new GameFixture();
		var fireball = Game.instance.skillManager.GetSkill("fireball");
		fireball.level = 3;
		Show<SkillUpgradedPanel>(game, "SkillUpgraded").SetData(fireball);
		// The upgraded panel starts at the previous level, 2, and shows 3 after 1.5 s.
		Assert.Equal("2", T(game, "SkillUpgraded/Level"));
		game.Step(1.5f);
		Assert.Equal("3", T(game, "SkillUpgraded/Level"));

		// Unlock: Appear, then the OnAppeared event asks for Open; OnOpened ends it.
		var unlock = Show<SkillAnimPanel>(game, "SkillAnim");
		var animator = unlock.GetComponent<Animator>();
		var calls = new List<string>();
		unlock.onAppearedEvent += () => calls.Add("appeared");
		unlock.onOpenedEvent += () => calls.Add("opened");
		unlock.SetData(fireball);
		// The icon stays hidden until the upgrade animation starts.
		Assert.False(On(game, "SkillAnim/Icon"));
		unlock.ShowUpgradeAnimation(() => calls.Add("complete"));
		Assert.True(animator.GetTrigger("Appear") && On(game, "SkillAnim/Icon"));
		Host.Send(P + "SkillAnim", "OnAppeared");
		Assert.True(animator.GetTrigger("Open"));
		Host.Send(P + "SkillAnim", "OnOpened");
		Assert.Equal(new[] { "appeared", "opened", "complete" }, calls);
		// Reset hides the icon again.
		unlock.Reset();
		Assert.False(On(game, "SkillAnim/Icon"));

		var stamp = Show<QuestCompletePanel>(game, "QuestComplete");
		bool ended = false;
		stamp.SetData(50, 0);
		stamp.PlayAnimation(() => ended = true);
		Assert.True(stamp.GetComponent<Animator>().GetTrigger("Play"));
		// The exp text reads 50, and with this data the gold row stays hidden.
		Assert.Equal(("50", false), (T(game, "QuestComplete/Exp/Text"), On(game, "QuestComplete/Gold")));
		// The callback passed to PlayAnimation waits for the OnAnimationEnd animation event.
		Host.Send(P + "QuestComplete", "OnAnimationEnd");
		Assert.True(ended);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void UIPanelAndFadePanel_FadeAndReset()
	{
		using var game = new GameFixture();
		var fade = Show<FadePanel>(game, "Fade");
		var group = fade.GetComponent<CanvasGroup>();
		game.Step(0.4f);
		// Show fades the panel in to full alpha within 0.4 s.
		Assert.Equal(1f, group.alpha);
		fade.panel.alpha = fade.gameOverTextGroup.alpha = fade.nineLivesGroup.alpha = 1;
		fade.SetData("Game over");
		// SetData resets the three inner groups to alpha 0 and sets the game-over text.
		Assert.Equal(new[] { 0f, 0f, 0f }, new[] { fade.panel.alpha, fade.gameOverTextGroup.alpha, fade.nineLivesGroup.alpha });
		Assert.Equal("Game over", T(game, "Fade/GameOver/Text"));

		// Hide switches the panel off once faded out, unless a Show comes first.
		var ui = fade.GetComponent<UIPanel>();
		ui.Hide();
		game.Step(0.1f);
		// Hide makes the panel non-interactable as soon as it starts fading.
		Assert.False(group.interactable);
		ui.Show();
		game.Step(0.5f);
		// A Show before the fade-out ends keeps the panel active, and it returns to full alpha and
		// interactable.
		Assert.Equal((true, 1f, true), (fade.gameObject.activeSelf, group.alpha, group.interactable));
		ui.Hide();
		game.Step(0.3f);
		Assert.False(fade.gameObject.activeSelf);
	}
}
