/*
 * Builds the world map HUD under the GUI canvas: groups for the level emblem, level-up, stats,
 * combat and the screen corners, then a WorldMapHUD whose fields point at them. It also makes two
 * prefabs the HUD receives: an objective tracker with an image, and a world button whose button,
 * gamepad hint, icon text, layout element and canvas group are wired to a WorldButton.
 */
using UnityEngine;
using UnityEngine.UI;

// The world map HUD on the GUI canvas, with its world button and objective tracker prefabs.
public static partial class Scenes
{
	static void BuildHud(GameObject gui)
	{
		var hud = Obj("HUD", gui, true);
		var emblem = Group("LevelEmblem", hud);
		var levelUp = Group("LevelUp", hud);
		// The level bar sits inside LevelUp, the same group the HUD gets as m_LevelUpCanvasGroup.
		var bar = Obj("LevelBar", levelUp.gameObject, true);
		var stats = Group("LevelStats", hud);
		var topRight = Group("TopRight", hud);
		var bottomLeft = Group("BottomLeft", hud);
		var bottomRight = Group("BottomRight", hud);
		// CombatGroup goes to the HUD both as a group and as its transform.
		var combatGroup = Group("CombatGroup", hud);

		var tracker = Prefab("ObjectiveTracker");
		tracker.AddComponent<Image>();
		var worldButton = Prefab("WorldButton");
		var buttonGo = Button("Button", worldButton).gameObject;
		// The icon text sits under the world button's Button child.
		var label = Obj("IconText", buttonGo, true);
		Add<WorldButton>(worldButton, "button", buttonGo.GetComponent<Button>(),
			"hint", Add<GamepadButton>(Image("Hint", worldButton).gameObject, "buttonId", InputHandler.Button.Confirm),
			"iconText", Add<IconText>(label, "icon", Image("Icon", label), "text", Text("Text", label, "")),
			"layoutElement", label.AddComponent<LayoutElement>(), "cg", worldButton.AddComponent<CanvasGroup>());

		// The level text starts at "1".
		Add<CatQuest.UI.WorldMapHUD>(hud, "m_LevelText", Text("Level", emblem.gameObject, "1"),
			"m_CombatStatsGroup", combatGroup, "m_CombatGroupTransform", combatGroup.transform,
			"m_InventoryButton", Button("Inventory", bottomRight.gameObject), "m_MinimapButton", Button("Minimap", topRight.gameObject),
			"m_FlyingButton", Button("Flying", bottomLeft.gameObject),
			"m_LevelUpCanvasGroup", levelUp, "m_LevelUpEmblem", Button("LevelUpEmblem", emblem.gameObject),
			"m_LevelUpProgressBar", Add<ResourceBar>(bar, "backgroundBar", Image("Background", bar), "foregroundBar", Image("Foreground", bar),
				"foregroundText", Text("Text", bar, "")),
			"m_LevelStatsGroup", stats, "m_StatHp", Row("Hp", stats.gameObject), "m_StatAtk", Row("Attack", stats.gameObject),
			"m_StatMag", Row("Magic", stats.gameObject),
			"m_LevelEmblemGroup", emblem, "m_TopLeftGroup", Group("TopLeft", hud), "m_TopRightGroup", topRight,
			"m_BottomLeftGroup", bottomLeft, "m_BottomRightGroup", bottomRight, "m_BottomMiddleGroup", Group("BottomMiddle", hud),
			"objectiveTrackerGroup", Obj("ObjectiveTrackers", hud, true), "objectiveTrackerPrefab", tracker,
			"buttonGroup", Group("WorldButtons", hud), "buttonPrefab", worldButton, "atmosphere", Image("Atmosphere", hud));
	}
}
