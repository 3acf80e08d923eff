/*
 * Tests that drive the inventory test scene through a GameFixture by clicking the Equip button,
 * item widgets, the sort button and the tabs. They then check texts, sprite names, colors, active
 * flags and the player's equipped slots. Each test opens its own fixture with using, so it is
 * disposed when the test ends. Every path is built from Panel, and the Diff and T helpers read the
 * stat-difference and description texts under the equipment tab.
 */
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class J15_EquipmentInventoryTests
{
	public const string Panel = Scenes.InventoryTestScene + "/Window/Panel/";
	const string Tab = Panel + "EquipmentTab/";

	// The game's inventory test scene opened through the scene stack: gear 3-32 and skills 1-4.
	public static GameFixture OpenInventory() => new GameFixture().Open(Scenes.InventoryTestScene);

	/// <summary>
	/// Returns the text component rather than its string, so tests can check both the number and
	/// its color.
	/// </summary>
	static TextMeshProUGUI Diff(GameFixture game, string stat) => game.Text(Tab + "Detail/" + stat);

	static string T(GameFixture game, string path) => game.Text(Tab + path).text;

	[Fact]
	public void J15_EquipmentInventory()
	{
		using var game = OpenInventory();
		// This reference is taken before any click, and the asserts after each Equip press read
		// the same array.
		var equipped = Game.instance.gameData.player.equipment.equipped;
		// Gear ids 3 to 32 make 32 - 3 + 1 = 30 item widgets.
		Assert.Equal(30, game.Find(Tab + "Items").transform.Cast<Transform>().Count());

		// Sorted by the head first: the straw hat (3) is selected, nothing is worn yet.
		Assert.Equal(("Straw Hat", "Lv. 1"), (T(game, "Desc/Name"), T(game, "Desc/Level")));
		Assert.Equal("UI_icon_head", game.Sprite(Tab + "Sort/Icon"));
		Assert.Equal("UI_button_OK", game.Sprite(Tab + "Desc/Equip"));

		// Equip toggles: the first press wears the hat (id 3) in slot 0 and turns the button into
		// NO, and the second press empties the slot again (-1).
		game.Click(Tab + "Desc/Equip");
		Assert.Equal(new[] { 3, -1, -1 }, equipped);
		Assert.True(game.Find(Tab + "Items/#0/Equipped").activeSelf);
		Assert.Equal("UI_button_NO", game.Sprite(Tab + "Desc/Equip"));

		game.Click(Tab + "Desc/Equip");
		Assert.Equal(new[] { -1, -1, -1 }, equipped);

		// Each sort press lists the next part's gear first.
		game.Click(Tab + "Sort");
		Assert.Equal("UI_icon_body", game.Sprite(Tab + "Sort/Icon"));
		Assert.Equal("body_4", game.Sprite(Tab + "Items/#0/Icon"));
		// Two more presses after body return to head, so the sort cycles through three parts, as
		// many as the equipped slots.
		game.Click(Tab + "Sort");
		game.Click(Tab + "Sort");
		Assert.Equal("UI_icon_head", game.Sprite(Tab + "Sort/Icon"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void StatDifferences_AgainstTheWornItem_GainsGreenLossesRedUnchangedHidden()
	{
		using var game = OpenInventory();
		var typography = Game.instance.staticGameData.values.typography;
		// The worn hat becomes the baseline that the following differences are measured against.
		game.Click(Tab + "Desc/Equip"); // straw hat: hp 2, def 3, mag 1

		game.Click(Tab + "Items/#1"); // leather cap: hp 4, def 6
		Assert.Equal("Leather Cap", T(game, "Desc/Name"));
		// Cap minus hat: hp 4 - 2 = +2 in green, def 6 - 3 = +3, and mag 0 - 1 = -1 in red.
		Assert.Equal(("+2", typography.mediumGreenTextColor), (Diff(game, "Hp").text, Diff(game, "Hp").color));
		Assert.Equal("+3", Diff(game, "Def").text);
		Assert.Equal(("-1", typography.redTextColor), (Diff(game, "Mag").text, Diff(game, "Mag").color));
		// Atk is 0 on both items, so its difference is hidden, and the cap's Atk and Mag
		// description lines are hidden too.
		Assert.False(Diff(game, "Atk").gameObject.activeSelf || game.Find(Tab + "Desc/Atk").activeSelf || game.Find(Tab + "Desc/Mag").activeSelf);

		// A higher level counts: the cap at level 3 gives 4 * 1.5 = 6 health.
		Game.instance.equipmentManager.GetEquipment(6).level.Value = 3;
		// Selecting another item and then the cap again rebuilds the detail with the new level.
		game.Click(Tab + "Items/#0");
		game.Click(Tab + "Items/#1");
		// Level 3 health 6 minus the hat's 2 gives +4.
		Assert.Equal(("+4", "Lv. 3"), (Diff(game, "Hp").text, T(game, "Desc/Level")));

		// The selected widget decides: the cap goes on in place of the hat, then equals the worn item.
		game.Click(Tab + "Desc/Equip");
		// Slot 0 now holds the cap (id 6), replacing the hat.
		Assert.Equal(6, Game.instance.gameData.player.equipment.equipped[0]);
		Assert.False(game.Find(Tab + "Items/#0/Equipped").activeSelf);
		Assert.All(new[] { "Hp", "Atk", "Def", "Mag" }, s => Assert.False(Diff(game, s).gameObject.activeSelf));

		// Other parts compare with their own empty slot: the whole stats are gains.
		game.Click(Tab + "Sort");
		game.Click(Tab + "Items/#0");
		Assert.Equal("Cloth Tunic", T(game, "Desc/Name"));
		// No body gear is worn, so the tunic's full hp shows as a gain.
		Assert.Equal("+4", Diff(game, "Hp").text);
	}

	[Fact]
	public void Tabs_HoverTintsPressShrinks_SelectingShowsItsView()
	{
		using var game = OpenInventory();
		var tints = Game.instance.staticGameData.values.tints;
		var tab = game.Find(Panel + "Tabs/Skill");
		Assert.Equal(tints.tabSelectedTint, game.Find(Panel + "Tabs/Equipment").GetComponent<Image>().color);
		Assert.Equal(0.55f, tab.GetComponent<CanvasGroup>().alpha);
		// Synthetic pointer events go straight to the tab through ExecuteEvents, without any
		// raycast.
		var e = new PointerEventData(null);
		ExecuteEvents.Execute(tab, e, ExecuteEvents.pointerEnterHandler);
		Assert.Equal(tints.buttonHighlightTint, tab.GetComponent<Image>().color);
		ExecuteEvents.Execute(tab, e, ExecuteEvents.pointerDownHandler);
		// While pressed, the tab shrinks to 0.9 on x and y.
		Assert.Equal(new Vector3(0.9f, 0.9f, 1), tab.transform.localScale);
		ExecuteEvents.Execute(tab, e, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.Execute(tab, e, ExecuteEvents.pointerExitHandler);
		// Releasing and leaving restores full scale and the black tint.
		Assert.Equal(Vector3.one, tab.transform.localScale);
		Assert.Equal(Color.black, tab.GetComponent<Image>().color);

		game.Click(Panel + "Tabs/Skill");
		Assert.Equal(1f, tab.GetComponent<CanvasGroup>().alpha);
		Assert.Equal(0.55f, game.Find(Panel + "Tabs/Equipment").GetComponent<CanvasGroup>().alpha);
		// Selecting the skill tab swaps the faded alpha and the active view.
		Assert.Equal((false, true), (game.Find(Panel + "EquipmentTab").activeSelf, game.Find(Panel + "SkillTab").activeSelf));
	}
}
