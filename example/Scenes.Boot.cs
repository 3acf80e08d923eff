/*
 * Builds the boot scene in one pass. First comes the Game object with one child per manager, then
 * the camera and the player. Next is the GUI canvas, which the HUD, panels, enemies, town board,
 * core loop and helper builders fill; each of them gets gui, and some also get game, as parent.
 * The scene transition, the loading animation and the title screen follow, and the title is its
 * own scene root.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The boot scene: Game with its managers, the player, the GUI canvas (FPS text, HUD, scene
// transition), the loading animation and the title screen.
public static partial class Scenes
{
	static void BuildBoot()
	{
		var game = Obj("Game");
		game.AddComponent<Game>();
		// Each manager gets its own child of Game named after its type, so Host paths reach it as
		// "Game/SaveManager" and so on.
		foreach (var type in new[] { typeof(SaveManager), typeof(QuestManager), typeof(PlayerManager), typeof(EquipmentManager),
			typeof(SkillManager), typeof(ChestManager), typeof(WorldmapManager), typeof(AudioManager), typeof(InputHandler) })
		{
			Obj(type.Name, game).AddComponent(type);
		}
		// The five icons are left empty; the two key arrays list the same five modifiers in the
		// same order, so index i of each belongs to one modifier.
		Add<MewGameManager>(Obj("MewGameManager", game), "modifierIcons", new Sprite[5],
			"modifierNameKeys", new[] { "MEW_MOD_NINE_LIVES", "MEW_MOD_FURRY_ARMORED", "MEW_MOD_LEVEL_ONE", "MEW_MOD_NAKED_CAT", "MEW_MOD_STRONGER_ENEMIES" },
			"modifierDescKeys", new[] { "MEW_MOD_NINE_LIVES_DESC", "MEW_MOD_FURRY_ARMORED_DESC", "MEW_MOD_LEVEL_ONE_DESC", "MEW_MOD_NAKED_CAT_DESC", "MEW_MOD_STRONGER_ENEMIES_DESC" });
		// The world map spans x 0..64 and y 0..-64 (see BuildWorldMap).
		Add<EnemyManager>(Obj("EnemyManager", game), "gridSettings", new WorldGridSettings { rows = 4, columns = 4, worldWidth = 64, worldHeight = 64 });
		// The camera sits at z -10, in front of the 2D plane at z 0.
		Obj("Camera", game).AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);

		var player = Obj("Player", game);
		// The player's circle body, radius 0.3, is also PlayerController's hitBox.
		var body = Add<CircleCollider2D>(player, "radius", 0.3f);
		Add<PlayerController>(player, "rb", player.AddComponent<Rigidbody2D>(), "animator", player.AddComponent<Animator>(), "hitBox", body);

		// The GUI canvas is sized to the engine's screen width and height.
		var gui = Obj("GUI", game, true);
		gui.AddComponent<Canvas>();
		((RectTransform)gui.transform).sizeDelta = new Vector2(StandIn.Engine.ScreenWidth, StandIn.Engine.ScreenHeight);
		gui.AddComponent<CanvasScaler>();
		gui.AddComponent<GUISystem>();
		// The FPS text starts empty.
		Text("FPS", gui, "").gameObject.AddComponent<FPSText>();
		BuildHud(gui);
		BuildPanels(gui);
		BuildEnemies(game, gui);
		BuildTownBoard(gui);
		BuildCoreLoop(game, gui);
		BuildHelpers(game, gui);
		// The transition is created after the other GUI children, so it is their last sibling;
		// Unity UI draws later siblings on top, so it covers the rest.
		var transition = Obj("Transition", gui, true);
		transition.AddComponent<Image>();
		// Four texts, "Loading" followed by 0 to 3 dots (i dots for Dots{i}).
		for (int i = 0; i < 4; i++) Text("Dots" + i, transition, "Loading" + new string('.', i));
		// SceneStackManager sits on Game; its effect is the SceneTransition on the transition
		// object, whose loading icon is the Icon image.
		Add<SceneStackManager>(Obj("SceneStackManager", game), "effect", Add<SceneTransition>(transition, "loadingIcon", Image("Icon", transition)));

		// The boot scene's loading animation, its art three blank placeholders.
		var loading = Obj("Loading", null, true);
		var dots = Obj("Dots", loading, true);
		// The dots start hidden.
		dots.SetActive(false);
		Add<Loading>(loading, "list", new List<Sprite> { new Sprite { name = "loading_0" }, new Sprite { name = "loading_1" }, new Sprite { name = "loading_2" } },
			"loading", dots, "loadingT", Image("Image", loading));
		// The title screen is built last, as its own root.
		BuildTitle();
	}

	static void BuildTitle()
	{
		var root = Obj("Title", null, true);
		var title = root.AddComponent<Title>();

		var menu = Obj("Menu", root, true);
		var content = Obj("Content", menu, true);
		var normal = Obj("Normal", content, true);
		var mew = Obj("Mew", content, true);
		// Divider is the prefab Title_Menu_Console gets as HGroupDividerPrefab.
		var divider = Prefab("Divider");
		divider.AddComponent<Image>();
		// Arrow makes a button under Menu with an IconButton; Hint makes an image under Menu with
		// a GamepadButton bound to the given button id.
		IconButton Arrow(string name) => Add<IconButton>(Button(name, menu).gameObject);
		GamepadButton Hint(string name, InputHandler.Button id) => Add<GamepadButton>(Image(name, menu).gameObject, "buttonId", id);
		var notice = Image("MewNotice", menu);
		// Normal and Mew hold their three texts in the same order (new game, continue, settings),
		// and texts and mewGameTexts keep that order.
		Set(title, "menu", Add<Title_Menu_Console>(menu,
			"texts", new List<TextMeshProUGUI> { Text("NewGame", normal, "New Game"), Text("Continue", normal, "Continue"), Text("Settings", normal, "Settings") },
			"mewGameTexts", new List<TextMeshProUGUI> { Text("NewGame", mew, "New Mew Game"), Text("Continue", mew, "Continue"), Text("Settings", mew, "Settings") },
			"HGroupDividerPrefab", divider,
			"normalRectTransform", normal.transform, "mewRectTransform", mew.transform, "scrollRectContentTransform", content.transform,
			"leftArrow", Arrow("LeftArrow"), "rightArrow", Arrow("RightArrow"),
			"leftButtonHint", Hint("LeftHint", InputHandler.Button.PageLeft), "rightButtonHint", Hint("RightHint", InputHandler.Button.PageRight),
			"mewGameNotif", notice, "mewGameNotifCanvasGroup", notice.gameObject.AddComponent<CanvasGroup>(),
			"topLine", Image("TopLine", menu), "bottomLine", Image("BottomLine", menu), "paw", Image("Paw", menu)));

		var panel = Obj("MewGamePanel", root, true);
		var scale = Obj("Scale", panel, true);
		var list = Obj("List", scale, true);
		var viewport = Obj("Viewport", list, true);
		var items = Obj("Content", viewport, true);
		// The ScrollRect's content is Viewport/Content; the same transform goes to MewGamePanel as
		// contentTransform.
		Add<ScrollRect>(list, "viewport", viewport.transform, "content", items.transform);
		var item = Prefab("ModifierItem");
		Add<ModifierScrollListItem>(item, "panel", Image("Panel", item), "icon", Image("Icon", item),
			"nameText", Text("Name", item, ""), "descriptionText", Text("Description", item, ""),
			"checkbox", Add<Toggle>(Obj("Checkbox", item, true), "interactable", false), "hint", Add<GamepadButton>(Image("Hint", item).gameObject));
		Set(title, "mewGamePanel", Add<MewGamePanel>(panel, "cg", panel.AddComponent<CanvasGroup>(),
			"scaleTransform", scale.transform, "scrollRect", list.GetComponent<ScrollRect>(), "contentTransform", items.transform,
			"modifierListItemPrefab", item, "startButton", Button("Start", scale), "closeButton", Button("Close", scale),
			"rewardIcon", Image("RewardIcon", scale), "rewardName", Text("RewardName", scale, ""),
			"titleScript", title, "modCountRewardLabel", Text("ModifierCount", scale, "")));
		// The panel starts hidden.
		panel.SetActive(false);

		var confirmation = Obj("Confirmation", root, true);
		Set(title, "confirmationPanel", Add<TextPanel>(confirmation, "text", Text("Text", confirmation, ""), "subtext", Text("Subtext", confirmation, "")));
		// The confirmation panel starts hidden.
		confirmation.SetActive(false);
	}
}
