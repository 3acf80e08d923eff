using UnityEngine;

// The world map's places (one trigger of each kind, near the start at (0, 0)) and KitCat's shop,
// where chests are bought. Paths: Triggers/<id>.
public static partial class Scenes
{
	static void WorldTriggers(GameObject triggers)
	{
		Trigger<TownTrigger>("town_village", triggers, new Vector3(8, -4)).townId = "village";
		Chest("chest_001", triggers, new Vector3(3, -2), ChestType.Regular);
		Chest("chest_gold", triggers, new Vector3(12, -3), ChestType.Gold);
		Trigger<ArcaneAltarTrigger>("altar_fireball", triggers, new Vector3(14, -8)).skillId = "fireball";
		Trigger<ArcaneTempleTrigger>("temple_heal", triggers, new Vector3(40, -20)).skillId = "heal";
		Trigger<CatnapTrigger>("catnap_shrine", triggers, new Vector3(2, -8));
		Message("signpost", triggers, new Vector3(1, -3), "signpost_01", MetaType.None);
		Message("monument", triggers, new Vector3(16, -2), "monument_01", MetaType.Monument);
		Trigger<KitCatTrigger>("kitcat", triggers, new Vector3(25, -5));

		var tree = Obj("tree", triggers);
		tree.transform.position = new Vector3(2, 2);
		tree.AddComponent<EdgeCollider2D>();
		tree.AddComponent<TreeShakeTrigger>().triggerId = "tree";
		Add<AmbienceTrigger>(Area("forest_ambience", triggers, new Vector3(0, -20), 8), "soundId", "amb_forest");
		Sprites(Area("house_roof", triggers, new Vector3(8, -6), 1), 2).AddComponent<HideSpriteTrigger>();
		Sprites(Area("hidden_path", triggers, new Vector3(10, -12), 1), 1).AddComponent<ShowSpriteTrigger>();
	}

	static void BuildKitCat()
	{
		var triggers = Obj("Triggers");
		SceneSettings(new GameTrigger[] { Trigger<KitCatTrigger>("kitcat_exit", triggers, new Vector3(0, -3)),
			Chest("kitcat_chest", triggers, new Vector3(-2, 0), ChestType.Regular), Chest("kitcat_chest_gold", triggers, new Vector3(2, 0), ChestType.Gold) });
	}

	// A chest: the chest sprite and its shadow.
	static ChestTrigger Chest(string id, GameObject parent, Vector3 position, ChestType type)
	{
		var go = Obj(id, parent);
		go.transform.position = position;
		Add<BoxCollider2D>(go, "size", new Vector2(2, 2));
		Sprites(go, 2);
		return Add<ChestTrigger>(go, "triggerId", id, "type", type, "baseLevel", 3, "mewLevel", 20, "useMewSettings", true);
	}

	static MessageTrigger Message(string id, GameObject parent, Vector3 position, string messageId, MetaType metaType)
	{
		var t = Trigger<MessageTrigger>(id, parent, position);
		t.messageTriggerId = messageId;
		t.metaType = metaType;
		return t;
	}

	static GameObject Area(string name, GameObject parent, Vector3 position, float radius)
	{
		var go = Obj(name, parent);
		go.transform.position = position;
		Add<CircleCollider2D>(go, "radius", radius);
		return go;
	}

	static GameObject Sprites(GameObject go, int count)
	{
		for (int i = 0; i < count; i++) Obj("Sprite" + i, go).AddComponent<SpriteRenderer>();
		return go;
	}
}
