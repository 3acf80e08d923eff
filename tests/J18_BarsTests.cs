/*
 * Drives the HUD bars and the quest toast through a GameFixture, advancing time with Step and
 * reading each bar's width from its RectTransform sizeDelta.x. Each test owns a fixture disposed
 * by using. The first test changes player combat stats in a new game and lets the bars react. The
 * others call the bar and notification components directly. Player bars are 200 wide when full.
 */
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class J18_BarsTests
{
	const string Toast = "Game/GUI/Notification/Toast";

	// The width of a bar part under Game/GUI/Bars.
	static float W(GameFixture game, string part) => ((RectTransform)game.Find("Game/GUI/Bars/" + part).transform).sizeDelta.x;

	[Fact]
	public void J18_BarsAndToasts()
	{
		using var game = new GameFixture().NewGame();
		var combat = Game.instance.gameData.player.combat;
		var icon = game.Find("Game/GUI/Bars/Hp/Icon").GetComponent<Image>();
		// A new game starts with a full 200-wide HP bar and the defence sprite on the icon.
		Assert.Equal((200f, "UI_statDef"), (W(game, "Hp/HpForeground"), icon.sprite.name));

		// A hit: the foreground shrinks at once, the midground follows after a pause.
		combat.currentHealth.Value = combat.hp.Value / 4;
		// The expected width scales 200 by the health ratio, so a quarter of hp gives about 50.
		float quarter = 200f * combat.currentHealth.Value / combat.hp.Value;
		game.Step(0.3f);
		Assert.Equal((quarter, 200f), (W(game, "Hp/HpForeground"), W(game, "Hp/HpMidground")));
		game.Step(0.4f);
		Assert.Equal(quarter, W(game, "Hp/HpMidground"));

		combat.currentDefence.Value = 0;
		combat.maxMana.baseValue = 100;
		combat.currentMana.Value = 40;
		game.Step(0.7f);
		// Zero defence swaps the icon to the health sprite and empties the defence midground,
		// while 40 of 100 mana fills 80 of 200.
		Assert.Equal(("UI_iconHealth", 0f, 80f), (icon.sprite.name, W(game, "Hp/DefMidground"), W(game, "Mana/Foreground")));

		// The quest toast slides down on a tap, waits and slides back up.
		game.Find(Toast).GetComponent<QuestNotification>().UpdateToast("Wolves", "Defeat the wolves", 3, 5);
		Assert.Equal("3/5", game.Text(Toast + "/ProgressText").text);
		// The toast rests at y 80, then sits at 0 0.3 s after the click and is back at 80 2.1 s
		// after it.
		Assert.Equal(80, game.Find(Toast).transform.localPosition.y);
		game.Click("Game/GUI/Notification");
		game.Step(0.3f);
		Assert.Equal(0, game.Find(Toast).transform.localPosition.y, 1);
		game.Step(1.8f);
		Assert.Equal(80, game.Find(Toast).transform.localPosition.y, 1);
		// Progress of 3 of 5 fills 120 of a 200-wide bar.
		Assert.Equal(120, ((RectTransform)game.Find(Toast + "/Progress/Foreground").transform).sizeDelta.x, 1);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Bars_FillClampedToZeroAndOne_MidgroundTrailsOnlyWhenAnimated()
	{
		using var game = new GameFixture();
		var hp = game.Find("Game/GUI/Bars/Hp").GetComponent<PlayerHpBar>();
		// 150 of 100 would be 300 wide but clamps to 200, and a negative value clamps to 0.
		hp.UpdateHpBar(150, 100, false);
		Assert.Equal(200, W(game, "Hp/HpForeground"));
		hp.UpdateHpBar(-5, 100, false);
		Assert.Equal(0, W(game, "Hp/HpForeground"));
		hp.UpdateDefBar(5, 10);
		game.Step(0.7f);
		// With a max of 0 the foreground reads 0, and this unanimated call leaves the midground at
		// the 100 it reached from 5 of 10.
		hp.UpdateDefBar(5, 0, false);
		Assert.Equal((0f, 100f), (W(game, "Hp/DefForeground"), W(game, "Hp/DefMidground")));

		var enemy = game.Find("Game/GUI/Bars/EnemyHp").GetComponent<EnemyHpBar>();
		enemy.UpdateSize(2);
		// UpdateSize(2) makes the full width 88, so 30 of 120 fills 22, while the midground still
		// reads 200 until it trails.
		Assert.Equal(88, W(game, "EnemyHp/Background"));
		enemy.UpdateBar(30, 120);
		game.Step(0.3f);
		Assert.Equal((22f, 200f), (W(game, "EnemyHp/Foreground"), W(game, "EnemyHp/Midground")));
		game.Step(0.4f);
		Assert.Equal(22, W(game, "EnemyHp/Midground"), 1);
		enemy.UpdateBar(30, 120);
		enemy.UpdateBar(500, 120, false); // at once: the pending animation is dropped
		game.Step(0.7f);
		// 500 of 120 clamps to the full 88, and the midground stays there instead of dropping back
		// to 22.
		Assert.Equal((88f, 88f), (W(game, "EnemyHp/Foreground"), W(game, "EnemyHp/Midground")));

		// The resource bar's text shows the value alone; overcharge bar i fills past i+1 full bars.
		var rage = game.Find("Game/GUI/Bars/Rage").GetComponent<ManaResourceBar>();
		rage.UpdateBar(30, 120, false);
		// 30 of 120 is a quarter, so 50 of 200.
		Assert.Equal((50f, "30"), (W(game, "Rage/Foreground"), game.Text("Game/GUI/Bars/Rage/Text").text));
		rage.UpdateOverchargeBar(250, 100);
		game.Step(0.3f);
		// 250 of 100 is two and a half bars: bar 1 is full at 200 and bar 2 is half at 100.
		Assert.Equal((200f, 100f), (W(game, "Rage/Overcharge1"), W(game, "Rage/Overcharge2")));
		rage.UpdateOverchargeBar(80, 100);
		game.Step(0.3f);
		// 80 is below one full bar, so both overcharge bars empty.
		Assert.Equal((0f, 0f), (W(game, "Rage/Overcharge1"), W(game, "Rage/Overcharge2")));
	}

	[Fact]
	public void Notification_NeverRestartsWhileItRuns()
	{
		using var game = new GameFixture();
		var system = game.Find("Game/GUI/Notification").GetComponent<NotificationSystem>();
		var toast = game.Find(Toast).GetComponent<QuestNotification>();
		system.Shownotification();
		game.Step(1);
		// This call lands while the first run is still going.
		system.Shownotification();
		Assert.True(toast.enabled);
		game.Step(1); // 1.92 s after the first: done, where a restart would still be down
		Assert.False(toast.enabled);
		Assert.Equal(80, toast.transform.localPosition.y, 1);
		system.Shownotification();
		game.Step(0.3f);
		// After a run has ended, a new call starts the toast again, and it is down within 0.3 s.
		Assert.Equal(0, toast.transform.localPosition.y, 1);
	}
}
