using System.Linq;
using StandIn;
using UnityEngine.UI;
using Xunit;
using static J15_EquipmentInventoryTests;

public class J16_SkillInventoryTests
{
	const string Tab = Panel + "SkillTab/";
	const string Slots = Tab + "Slots/";

	static GameFixture OpenSkillTab()
	{
		var game = OpenInventory();
		Game.instance.gameData.player.combat.magic.baseValue = 7;
		game.Click(Panel + "Tabs/Skill");
		return game;
	}

	static string T(GameFixture game, string path) => game.Text(Tab + path).text;

	static bool InEquipMode(GameFixture game)
		=> game.Find(Slots.TrimEnd('/')).GetComponentsInChildren<SkillDetailSlotWidget>(true).All(s => s.isSelectable);

	[Fact]
	public void J16_SkillInventory()
	{
		using var game = OpenSkillTab();
		var equipped = Game.instance.gameData.player.skills.equipped;
		Assert.Equal("Fireball", T(game, "Desc/Name"));
		Assert.Equal("10", T(game, "Desc/Number")); // 150% of magic 7, floored
		Assert.Equal("DMG", T(game, "Desc/Label"));
		Assert.Contains("deals 150% of your magic", T(game, "Desc/Description"));
		Assert.Equal("UI_button_OK", game.Sprite(Tab + "Desc/Equip"));

		// Equip mode: the slots pulse until one is chosen.
		game.Click(Tab + "Desc/Equip");
		game.Step(0.3f);
		Assert.True(InEquipMode(game));
		Assert.Equal(1f, game.Find(Slots + "Slot2/Hint").GetComponent<Image>().color.a, 2);
		game.Click(Slots + "Slot2/Icon");
		Assert.Same(Game.instance.skillManager.GetSkill("fireball"), equipped[2]);
		Assert.False(InEquipMode(game));
		Assert.Equal("UI_skill_fireball", game.Sprite(Slots + "Slot2/Icon"));
		Assert.True(game.Find(Tab + "Items/#0/Equipped").activeSelf);
		Assert.Equal("UI_button_NO", game.Sprite(Tab + "Desc/Equip"));

		// The remove button takes it off again.
		game.Click(Tab + "Desc/Equip");
		Assert.Null(equipped[2]);
		Assert.Equal("UI_skill_empty", game.Sprite(Slots + "Slot2/Icon"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Descriptions_EquipModeToggles_SlotChoiceReplaces_SlotTapSelects()
	{
		using var game = OpenSkillTab();
		var equipped = Game.instance.gameData.player.skills.equipped;
		game.Click(Tab + "Items/#1");
		Assert.Equal(("+20", "HP"), (T(game, "Desc/Number"), T(game, "Desc/Label")));
		Game.instance.skillManager.GetSkill("cattrap").data.effects.Add(new HealEffect { value = 5 });
		game.Click(Tab + "Items/#2");
		Assert.Equal("14", T(game, "Desc/Number")); // the trap's nested damage: 200%, alone
		game.Click(Tab + "Items/#3");
		Assert.Equal("17", T(game, "Desc/Number")); // astropaw: 250%

		// A second press cancels; an empty slot tapped outside equip mode does nothing.
		game.Click(Tab + "Desc/Equip");
		game.Click(Tab + "Desc/Equip");
		Assert.False(InEquipMode(game));
		game.Click(Slots + "Slot0/Icon");
		Assert.All(equipped, Assert.Null);

		// Closing the inventory cancels too.
		game.Click(Tab + "Desc/Equip");
		game.Publish("InventoryAction TOGGLE");
		Assert.False(InEquipMode(game));
		game.Publish("InventoryAction TOGGLE");

		// Astropaw into slot 0, then fireball into the same slot replaces it.
		game.Click(Tab + "Desc/Equip");
		game.Click(Slots + "Slot0/Icon");
		game.Click(Tab + "Items/#0");
		game.Click(Tab + "Desc/Equip");
		game.Click(Slots + "Slot0/Icon");
		Assert.Equal(new[] { "fireball", null, null, null }, equipped.Select(s => s?.data.id));
		Assert.False(game.Find(Tab + "Items/#3/Equipped").activeSelf);

		// Outside equip mode a filled slot selects its skill.
		game.Click(Tab + "Items/#1");
		game.Click(Slots + "Slot0/Icon");
		Assert.Equal("Fireball", T(game, "Desc/Name"));
	}
}
