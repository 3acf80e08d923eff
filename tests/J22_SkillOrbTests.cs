using System.Linq;
using Prime31.TouchKit;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class J22_SkillOrbTests
{
	// Swipes in the bottom-middle strip of the 1920x1080 screen.
	static readonly Vector2 Strip = new Vector2(960, 100);

	// A new game on the world map, with skills put in slots as the inventory does.
	static GameFixture WorldMapWithSkills(params string[] ids)
	{
		var game = new GameFixture().NewGame();
		for (int i = 0; i < ids.Length; i++)
			if (ids[i] != null) game.Publish("SkillAction EQUIP skill=" + ids[i] + " slot=" + i);
		return game;
	}

	static void Swipe(GameFixture game, TKSwipeDirection direction, Vector2? at = null)
	{
		TouchKit.Swipe(direction, at ?? Strip);
		game.Step(0.6f);
	}

	static int Turned(GameFixture game) => Mathf.RoundToInt(game.Find("SkillOrbs").transform.rotation.eulerAngles.z);

	[Fact]
	public void J22_SkillOrbs()
	{
		using var game = WorldMapWithSkills("fireball", "heal", null, "astropaw");
		Assert.False(game.Find("SkillOrbs/PageOne/Orb0").activeSelf); // empty when the map started

		// The second page holds slot 3; swiping back fills the first page with slots 0-2.
		Swipe(game, TKSwipeDirection.Left);
		Assert.Equal("UI_skill_astropaw", game.Sprite("SkillOrbs/PageTwo/Orb0"));
		Assert.False(game.Find("SkillOrbs/PageTwo/Orb1").activeSelf);
		Swipe(game, TKSwipeDirection.Right);
		Assert.Equal("UI_skill_fireball", game.Sprite("SkillOrbs/PageOne/Orb0"));
		Assert.True(game.Find("SkillOrbs/PageOne/Orb1").activeSelf);
		Assert.False(game.Find("SkillOrbs/PageOne/Orb2").activeSelf);

		// Combat fills the rage; a full orb can be used, which spends the cost.
		var fireball = Game.instance.skillManager.GetSkill("fireball");
		var button = game.Find("SkillOrbs/PageOne/Orb0/Mask/Button").GetComponent<Button>();
		var mask = (RectTransform)game.Find("SkillOrbs/PageOne/Orb0/Mask").transform;
		fireball.rage = 50;
		game.Publish("SkillEvent RAGE_GENERATED skill=fireball");
		game.Step(0.3f);
		Assert.False(button.interactable);
		Assert.Equal(1 + 50, mask.sizeDelta.y, 1);
		fireball.rage = 130;
		game.Publish("SkillEvent RAGE_GENERATED skill=fireball");
		game.Step(0.3f);
		Assert.True(button.interactable);
		Assert.Equal(1 + 130, mask.sizeDelta.y, 1); // overfilled

		var events = GameFixture.Record<SkillEvent>();
		game.Click("SkillOrbs/PageOne/Orb0/Mask/Button");
		game.Step(0.3f);
		Assert.Equal(new[] { fireball }, events.Where(e => e.type == SkillEvent.EventType.USED).Select(e => e.skill));
		Assert.Equal(30, fireball.rage);
		Assert.False(button.interactable);
		Assert.Equal(1 + 30, mask.sizeDelta.y, 1);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Pages_TwoForFourSlots_OnlyHorizontalSwipesInTheStrip()
	{
		using var game = WorldMapWithSkills("fireball");
		Swipe(game, TKSwipeDirection.Right); // already on the first page
		Swipe(game, TKSwipeDirection.Left, new Vector2(100, 100)); // outside the strip
		Swipe(game, TKSwipeDirection.Up);
		Assert.Equal(0, Turned(game));
		Swipe(game, TKSwipeDirection.Left);
		Assert.Equal(180, Turned(game));
		Swipe(game, TKSwipeDirection.Left); // no third page
		Assert.Equal(180, Turned(game));
		Swipe(game, TKSwipeDirection.Right);
		Assert.Equal(0, Turned(game) % 360);
		Assert.Equal("UI_skill_fireball", game.Sprite("SkillOrbs/PageOne/Orb0"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void LeavingTheMap_OrbsNoLongerFollowSwipesOrRage()
	{
		using var game = WorldMapWithSkills("fireball", null, null, "astropaw");
		Swipe(game, TKSwipeDirection.Left);
		Swipe(game, TKSwipeDirection.Right);
		var button = game.Find("SkillOrbs/PageOne/Orb0/Mask/Button").GetComponent<Button>();
		var hidden = game.Find("SkillOrbs/PageTwo/Orb0").GetComponent<Image>();
		game.Publish("SkillAction EQUIP skill=heal slot=3");
		game.Open("VFXSystemTest");
		// The destroyed orbs and pages are left alone (the engine would throw on touching them).
		Swipe(game, TKSwipeDirection.Left);
		Game.instance.skillManager.GetSkill("fireball").rage = 100;
		game.Publish("SkillEvent RAGE_GENERATED skill=fireball");
		Assert.Equal("UI_skill_astropaw", hidden.sprite.name);
		Assert.False(button.interactable);
	}
}
