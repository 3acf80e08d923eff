using StandIn;
using UnityEngine;
using UnityEngine.UI;

// The core loop prototype under Game (its window is initialized by Game; the cat is Game/Cat) and
// its prefabs; small helpers in the boot scene (the level-up effect following the player, the
// player body's animation events, the HUD's settings button); the game's test scenes, opened by
// the scene manager (an empty SceneSettings each, as a gameplay scene needs).
public static partial class Scenes
{
	static Text UText(string name, GameObject parent, string text = "")
	{
		var t = Obj(name, parent, true).AddComponent<Text>();
		t.text = text;
		return t;
	}

	// A model: CharController on the root, its skinned mesh on a child.
	static GameObject Model(string name, GameObject parent, Vector3 position)
	{
		var go = parent == null ? Engine.Prefab(name) : Obj(name, parent);
		go.transform.position = position;
		Obj("Mesh", go).AddComponent<SkinnedMeshRenderer>();
		go.AddComponent<CharController>();
		return go;
	}

	static void BuildCoreLoop(GameObject game, GameObject gui)
	{
		Model("Cat", game, new Vector3(-1, 0));
		Engine.RegisterResource("Prefabs/Entity/Monster", Model("Monster", null, new Vector3(1, 0)));
		var damageText = Prefab("DamageFeedbackText");
		damageText.AddComponent<Text>();
		Engine.RegisterResource("Prefabs/UI/DamageFeedbackText", damageText);

		var window = Obj("CoreLoopDemo", gui, true);
		var dungeon = Button("Dungeon", window);
		Add<CoreLoopDemoWindow>(window, "m_DungeonButton", dungeon, "m_DungeonButtonText", UText("Text", dungeon.gameObject),
			"m_StatusText", UText("Status", window), "m_PointsText", UText("Points", window), "m_LevelText", UText("Level", window),
			"m_HpText", UText("Hp", window), "m_DmgText", UText("Dmg", window),
			"m_AddHpButton", Button("AddHp", window), "m_AddDmgButton", Button("AddDmg", window),
			"m_WaveText", UText("Wave", window), "m_CharHpTexts", new[] { UText("CatHp", window), UText("EnemyHp", window) },
			"m_XpProgressBar", Image("XpBar", window), "m_XpProgressText", UText("Xp", window), "m_MaxWaveText", UText("MaxWave", window));
	}

	static void BuildHelpers(GameObject game, GameObject gui)
	{
		var levelUp = Obj("LevelUpVFX", game);
		levelUp.AddComponent<Animator>();
		levelUp.AddComponent<PlayOnceAnimation>();
		var effect = Obj("Effect", levelUp);
		effect.AddComponent<SpriteRenderer>();
		Add<LevelUpVFX>(levelUp, "levelUpVfx", effect);
		Obj("Body", game.transform.Find("Player").gameObject).AddComponent<AnimationEventHandler>();
		Button("Settings", gui.transform.Find("HUD/TopRight").gameObject).gameObject.AddComponent<SettingsButton>();
	}

	static void RegisterTestScenes()
	{
		Engine.RegisterScene("CombatTextTest", () => {
			var root = Obj("CombatTextTest", null, true);
			var button = Button("Button", root);
			UText("Text", button.gameObject, "Hit");
			Add<CombatTextTest>(root, "button", button);
			// An xp text (number and "xp" side by side) and a button filled through its mask.
			var exp = Obj("ExpText", root, true);
			TMPro.TextMeshPro Tmp(string name, string text) { var t = Obj(name, exp, true).AddComponent<TMPro.TextMeshPro>(); t.text = text; return t; }
			Add<ExpText>(exp, "text", Tmp("Text", ""), "xp", Tmp("Xp", "xp"));
			var masked = Image("MaskedButton", root);
			var mask = Obj("Mask", masked.gameObject, true).AddComponent<RectMask2D>();
			Add<MaskedButton>(masked.gameObject, "baseImage", masked, "mask", mask, "button", Button("Button", mask.gameObject));
			SceneSettings();
		});
		Engine.RegisterScene("PanelSystemTest", () => {
			Add<PanelSystemTest>(Obj("PanelSystemTest"), "place", new StaticPlaceData());
			SceneSettings();
		});
		Engine.RegisterScene("VFXSystemTest", () => {
			var root = Obj("VFXSystemTest", null, true);
			var canvas = Obj("Canvas", root, true).AddComponent<Canvas>();
			// One button per effect of VFXSystem's list (Game/VFXSystem), labelled with its index.
			for (int i = 0; i < VFXSystem.current.vfxPrefabs.Count; i++) UText("Text", Button("Play" + i, canvas.gameObject).gameObject, i.ToString());
			Add<VFXSystemTest>(root, "canvas", canvas);
			SceneSettings();
		});
	}
}
