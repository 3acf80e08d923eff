using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// On the GUI canvas: the player's bars, an enemy bar, the rage bar with its overcharge bars, the
// quest toast, and the panels the panel system shows (Game/GUI/Panels/<name>: off until shown,
// each a UIPanel). On the world map: the skill orbs, two pages of three.
public static partial class Scenes
{
	static GameObject Bar(string name, GameObject parent, params string[] images)
	{
		var bar = Obj(name, parent, true);
		foreach (var image in images) ((RectTransform)Image(image, bar).transform).sizeDelta = new Vector2(200, 20);
		return bar;
	}

	static Image Part(GameObject bar, string name) => bar.transform.Find(name).GetComponent<Image>();

	static IconText Row(string name, GameObject parent)
	{
		var go = Obj(name, parent, true);
		return Add<IconText>(go, "icon", Image("Icon", go), "text", Text("Text", go, ""));
	}

	static GameObject Panel(string name, GameObject parent)
	{
		var go = Obj(name, parent, true);
		Add<UIPanel>(go, "cg", go.AddComponent<CanvasGroup>());
		go.SetActive(false);
		return go;
	}

	static void BuildPanels(GameObject gui)
	{
		var bars = Obj("Bars", gui, true);
		var hp = Bar("Hp", bars, "Background", "HpMidground", "HpForeground", "DefMidground", "DefForeground");
		Add<PlayerHpBar>(hp, "icon", Image("Icon", hp), "backgroundBar", Part(hp, "Background"), "hpMidgroundBar", Part(hp, "HpMidground"),
			"hpForegroundBar", Part(hp, "HpForeground"), "defMidgroundBar", Part(hp, "DefMidground"), "defForegroundBar", Part(hp, "DefForeground"));
		var mana = Bar("Mana", bars, "Background", "Midground", "Foreground");
		Add<PlayerManaBar>(mana, "icon", Image("Icon", mana), "backgroundBar", Part(mana, "Background"),
			"midgroundBar", Part(mana, "Midground"), "foregroundBar", Part(mana, "Foreground"));
		var enemy = Bar("EnemyHp", bars, "Background", "Midground", "Foreground");
		Add<EnemyHpBar>(enemy, "backgroundBar", Part(enemy, "Background"), "foregroundBar", Part(enemy, "Foreground"),
			"midgroundBar", Part(enemy, "Midground"), "icon", Image("Icon", enemy));
		var rage = Bar("Rage", bars, "Background", "Foreground", "Overcharge1", "Overcharge2");
		Add<ManaResourceBar>(rage, "backgroundBar", Part(rage, "Background"), "foregroundBar", Part(rage, "Foreground"),
			"foregroundText", Text("Text", rage, ""), "overchargeBars", new List<Image> { Part(rage, "Overcharge1"), Part(rage, "Overcharge2") });

		var notification = Obj("Notification", gui, true);
		var toast = Obj("Toast", notification, true);
		((RectTransform)toast.transform).sizeDelta = new Vector2(400, 80);
		var progress = Bar("Progress", toast, "Background", "Foreground");
		var quest = Add<QuestNotification>(toast, "titleText", Text("Title", toast, ""), "descriptionText", Text("Description", toast, ""),
			"progressBar", Add<ResourceBar>(progress, "backgroundBar", Part(progress, "Background"), "foregroundBar", Part(progress, "Foreground")),
			"progressText", Text("ProgressText", toast, ""));
		Add<NotificationSystem>(notification, "notification", quest);

		var panels = Obj("Panels", gui, true);
		var item = Panel("ItemReward", panels);
		Add<ItemRewardPanel>(item, "itemName", Text("Name", item, ""), "itemImage", Image("Image", item), "itemLevel", Text("Level", item, ""),
			"panel", Image("Panel", item), "arrow", Image("Arrow", item), "hint", Text("Hint", item, ""),
			"iconTexts", new List<IconText> { Row("Def", item), Row("Hp", item), Row("Atk", item), Row("Mag", item) });
		var reward = Panel("Reward", panels);
		Add<RewardPanel>(reward, "bannerIcon", Image("Banner", reward), "title", Text("Title", reward, ""),
			"iconTexts", new List<IconText> { Row("Gold", reward), Row("Exp", reward), Row("Gem", reward) }, "button", Button("Ok", reward));
		var complete = Panel("QuestComplete", panels);
		complete.AddComponent<Animator>();
		Add<QuestCompletePanel>(complete, "stamp", Image("Stamp", complete), "exp", Row("Exp", complete), "gold", Row("Gold", complete));
		var upgraded = Panel("SkillUpgraded", panels);
		Add<SkillUpgradedPanel>(upgraded, "panel", Image("Panel", upgraded), "icon", Image("Icon", upgraded), "skillName", Text("Name", upgraded, ""),
			"level", Text("Level", upgraded, ""), "arrow", Image("Arrow", upgraded), "hint", Text("Hint", upgraded, ""));
		var unlock = Panel("SkillAnim", panels);
		Add<SkillAnimPanel>(unlock, "panel", Image("Panel", unlock), "animator", unlock.AddComponent<Animator>(), "icon", Image("Icon", unlock));
		var gallery = Panel("Gallery", panels);
		var box = Obj("Box", gallery, true);
		Add<GalleryPanel>(gallery, "image", Image("Image", box), "caption", Text("Caption", box, ""), "panel", Image("Panel", box),
			"arrow", Image("Arrow", box), "messageBoxTransform", box.transform);
		var text = Panel("Text", panels);
		Add<TextPanel>(text, "text", Text("Text", text, ""), "subtext", Text("Subtext", text, ""));
		var fade = Panel("Fade", panels);
		var screen = Group("Screen", fade);
		var gameOver = Group("GameOver", fade);
		var lives = Group("NineLives", fade);
		Text("Text", gameOver.gameObject, "");
		Add<FadePanel>(fade, "panel", screen, "background", screen.gameObject.AddComponent<Image>(), "gameOverTextGroup", gameOver,
			"nineLivesGroup", lives, "lifeCounter", Text("Lives", lives.gameObject, ""));
	}

	static void BuildSkillOrbs()
	{
		var root = Obj("SkillOrbs", null, true);
		var pages = new GameObject[2];
		for (int p = 0; p < 2; p++)
		{
			pages[p] = Obj(p == 0 ? "PageOne" : "PageTwo", root, true);
			for (int i = 0; i < 3; i++)
			{
				var orb = Obj("Orb" + i, pages[p], true);
				orb.AddComponent<Image>();
				var mask = Obj("Mask", orb, true);
				mask.AddComponent<RectMask2D>();
				var button = Button("Button", mask);
				Add<SkillButton>(button.gameObject, "button", button, "buttonAnimator", button.gameObject.AddComponent<Animator>(),
					"icon", button.image);
				orb.AddComponent<SkillOrb>();
			}
		}
		Add<SkillOrbController>(root, "pageOne", pages[0], "pageTwo", pages[1]);
	}
}
