/*
 * Builds the InventoryWindowTest scene. Its window panel holds two tabs, an equipment tab with
 * description, detail view and sort button, and a skill tab with description and slots. Two widget
 * prefabs supply the list entries. An InventoryWindow is wired to all of these, and an
 * InventoryWindowTest is given that window and a fresh GameData.
 */
using UnityEngine;
using UnityEngine.UI;

// The game's inventory test scene: InventoryWindowTest fills an InventoryWindow with gear 3-32 and
// skills 1-4 and opens on the equipment tab. Paths: InventoryWindowTest/Window/Panel/...
public static partial class Scenes
{
	/// <summary>
	/// Both the scene's name and its root's name, so Host paths start with it.
	/// </summary>
	public const string InventoryTestScene = "InventoryWindowTest";

	static void BuildInventoryTest()
	{
		var root = Obj(InventoryTestScene, null, true);
		var window = Obj("Window", root, true);
		var panel = Obj("Panel", window, true);
		var tabs = Obj("Tabs", panel, true);
		// A tab is a button with a canvas group and an InventoryTabWidget; the tabs array keeps
		// the order Equipment, then Skill.
		InventoryTabWidget Tab(string name)
		{
			var go = Button(name, tabs).gameObject;
			go.AddComponent<CanvasGroup>();
			return go.AddComponent<InventoryTabWidget>();
		}
		var tabWidgets = new[] { Tab("Equipment"), Tab("Skill") };

		// Equipment tab: gear list, description with four stat rows, sort button, differences.
		var equipTab = Obj("EquipmentTab", panel, true);
		var equipItems = Obj("Items", equipTab, true);
		var desc = Obj("Desc", equipTab, true);
		// The Def, Hp, Atk and Mag rows go under Desc.
		foreach (var stat in new[] { "Def", "Hp", "Atk", "Mag" }) Row(stat, desc);
		var sort = Button("Sort", equipTab);
		Add<EquipmentTabView>(equipTab, "descGroup", desc, "itemNameText", Text("Name", desc, ""), "itemLevelText", Text("Level", desc, ""),
			"equipButton", Button("Equip", desc), "sortButton", sort, "sortButtonIcon", Image("Icon", sort.gameObject));
		var detail = Obj("Detail", equipTab, true);
		var lives = Group("NineLives", detail);
		Add<EquipmentDetailView>(detail, "hp", Text("Hp", detail, ""), "atk", Text("Atk", detail, ""), "def", Text("Def", detail, ""),
			"mag", Text("Mag", detail, ""), "nineLivesGroup", lives, "lifeCounter", Text("Lives", lives.gameObject, ""));

		var equipWidget = Prefab("EquipWidget");
		equipWidget.AddComponent<Image>();
		equipWidget.AddComponent<Button>();
		Add<InventoryEquipWidget>(equipWidget, "icon", Image("Icon", equipWidget), "equippedMark", Image("Equipped", equipWidget).gameObject);

		// Skill tab: skill list, description, and the four slots of the equip mode.
		var skillTab = Obj("SkillTab", panel, true);
		var skillItems = Obj("Items", skillTab, true);
		var skillDesc = Obj("Desc", skillTab, true);
		Add<SkillTabView>(skillTab, "descGroup", skillDesc, "skillName", Text("Name", skillDesc, ""), "description", Text("Description", skillDesc, ""),
			"equipButton", Button("Equip", skillDesc), "number", Text("Number", skillDesc, ""), "text", Text("Label", skillDesc, ""));
		var slotsGo = Obj("Slots", skillTab, true);
		// One slot widget for each of the SlotCount slots, each with a matching Place transform.
		var slots = new SkillDetailSlotWidget[PlayerData.SkillsData.SlotCount];
		var places = new RectTransform[slots.Length];
		for (int i = 0; i < slots.Length; i++)
		{
			var slot = Obj("Slot" + i, slotsGo, true);
			slots[i] = Add<SkillDetailSlotWidget>(slot, "ring", Image("Ring", slot), "icon", Image("Icon", slot), "hint", Image("Hint", slot));
			places[i] = (RectTransform)Obj("Place" + i, slotsGo, true).transform;
			// Places step 80 apart along x: with four slots, 0, 80, 160 and 240.
			places[i].position = new Vector3(80 * i, 0);
		}
		Add<SkillDetailView>(slotsGo, "mobileSlotTransforms", places, "slots", slots,
			"tabHintL", Image("HintL", slotsGo), "tabHintR", Image("HintR", slotsGo), "instruction", Text("Instruction", slotsGo, "Choose a slot"));

		var skillWidget = Prefab("SkillWidget");
		skillWidget.AddComponent<Image>();
		skillWidget.AddComponent<Button>();
		Add<InventorySkillWidget>(skillWidget, "icon", Image("Icon", skillWidget), "equippedMark", Image("Equipped", skillWidget).gameObject);

		var inventory = Add<InventoryWindow>(window, "panel", panel, "tabs", tabWidgets,
			"equipmentTab", equipTab.GetComponent<EquipmentTabView>(), "equipmentDetail", detail.GetComponent<EquipmentDetailView>(),
			"skillTab", skillTab.GetComponent<SkillTabView>(), "equipContainer", equipItems.transform,
			"equipWidgetPrefab", equipWidget.GetComponent<InventoryEquipWidget>(), "skillContainer", skillItems.transform,
			"skillWidgetPrefab", skillWidget.GetComponent<InventorySkillWidget>());
		// The test gets a new GameData instead of the game's own data.
		Add<InventoryWindowTest>(root, "m_Window", inventory, "m_Data", new GameData());
		// Opened through the scene stack, it is a gameplay scene (no entry in the scene database).
		SceneSettings();
	}
}
