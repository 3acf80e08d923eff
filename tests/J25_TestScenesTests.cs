using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// The game's test scenes, opened through the scene manager (example/Scenes.TestScenes.cs; the
// inventory one is example/Scenes.Inventory.cs).
public class J25_TestScenesTests
{
	[Fact]
	public void J25_TestScenes()
	{
		using var game = new GameFixture();
		var events = GameFixture.Record<object>();

		// Combat text: each click publishes an empty ATTACK_RESOLVED.
		game.Open("CombatTextTest");
		events.Clear();
		game.Click("CombatTextTest/Button");
		game.Click("CombatTextTest/Button");
		Assert.Equal(2, events.OfType<CombatEvent>().Count(e => e.type == CombatEvent.EventType.ATTACK_RESOLVED && e.target == null));

		// Panel system: Space shows a three-line message, 1 inspects a chest.
		game.Open("PanelSystemTest");
		Host.Key(KeyCode.Space);
		Assert.Equal(new[] { "a", "b", "c" }, events.OfType<QuestEvent>().Single(e => e.type == QuestEvent.EventType.SHOW_MESSAGE && e.questId == null).messages);
		Host.Key(KeyCode.Alpha1);
		Assert.Single(events.OfType<ChestAction>(), e => e.type == ChestAction.ActionType.INSPECT);

		// Effects: a button's label is the index of the effect; five copies play around the player.
		game.Open("VFXSystemTest");
		Game.instance.gameData.player.worldmap.position.Value = new Vector3(4, -3);
		game.Click("VFXSystemTest/Canvas/Play1");
		var played = game.Find("Game/VFXSystem/VFX Container").transform.Cast<Transform>()
			.Where(t => t.GetComponent<Animator>().enabled).ToList();
		Assert.Equal(5, played.Count);
		Assert.All(played, t => {
			Assert.Equal(VisualEffect.Dying + "(Clone)", t.name);
			Assert.InRange((t.position - new Vector3(4, -3)).magnitude, 0, 0.5f);
		});

		// Inventory: the window is filled with gear 3 to 32 on its equipment tab.
		game.Open("InventoryWindowTest");
		Assert.Equal(30, game.Find("InventoryWindowTest/Window/Panel/EquipmentTab/Items").transform.Cast<Transform>().Count());
		Assert.Empty(Engine.Errors);
	}
}
