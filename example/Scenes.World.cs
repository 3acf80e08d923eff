using UnityEngine;

// The world map (the triggers, spawners and quest objects that Resources/Database/Quests names),
// the cave and the bonus game's end scene. A new game starts at (0, 0).
public static partial class Scenes
{
	static void BuildWorldMap()
	{
		BuildSkillOrbs();
		var triggers = Obj("Triggers");
		WorldTriggers(triggers);
		var cave = Trigger<CaveTrigger>("cave_001", triggers, new Vector3(30, -12));
		cave.caveId = "Cave_001";
		var spawners = Obj("Spawners");
		var objects = Obj("QuestObjects");
		SceneSettings(
			new GameTrigger[] { Trigger<ObjectiveTrigger>("goto_village", triggers, new Vector3(6, -6)),
				Trigger<ObjectiveTrigger>("goto_lake", triggers, new Vector3(20, -30)),
				Trigger<ObjectiveTrigger>("goto_tower", triggers, new Vector3(50, -50)), cave },
			new[] { QuestObject("npc_guide", objects, new Vector3(4, -4)), QuestObject("npc_lake_spirit", objects, new Vector3(21, -31)),
				QuestObject("bridge", objects, new Vector3(35, -40)), QuestObject("kitten", objects, new Vector3(18, -28)) },
			new[] { Spawner("spawner_wolves", "wolf", spawners, new Vector3(10, -10)),
				Spawner("spawner_dragons", "dragon", spawners, new Vector3(48, -46)) });
		BuildWorldEnemies();
		// The minimap's camera renders to a texture.
		var minimap = Obj("MinimapCamera").AddComponent<Camera>();
		minimap.targetTexture = new RenderTexture(512, 256, 0);
		minimap.gameObject.AddComponent<RTCameraFix>();
	}

	static void BuildCave()
	{
		SceneSettings(new GameTrigger[] { Trigger<CaveExitTrigger>("cave_exit", Obj("Triggers"), Vector3.zero) });
	}

	static void BuildMewGameEnd()
	{
		SceneSettings(new GameTrigger[] { Trigger<MewGameEndExitTrigger>("mewgame_exit", Obj("Triggers"), Vector3.zero) });
	}

	static SceneInfo SceneSettings(GameTrigger[] triggers = null, QuestObject[] questObjects = null, EnemySpawner[] spawners = null)
	{
		var go = Obj("SceneSettings");
		go.tag = "SceneSettings";
		return Add<SceneInfo>(go, "gameTriggers", triggers ?? new GameTrigger[0], "questObjects", questObjects ?? new QuestObject[0],
			"enemySpawners", spawners ?? new EnemySpawner[0]);
	}

	static T Trigger<T>(string id, GameObject parent, Vector3 position) where T : GameTrigger
	{
		var go = Obj(id, parent);
		go.transform.position = position;
		Add<BoxCollider2D>(go, "size", new Vector2(2, 2));
		return Add<T>(go, "triggerId", id);
	}

	static QuestObject QuestObject(string id, GameObject parent, Vector3 position)
	{
		var go = Obj(id, parent);
		go.transform.position = position;
		go.AddComponent<SpriteRenderer>();
		return Add<QuestObject>(go, "id", id);
	}

	static EnemySpawner Spawner(string id, string enemyId, GameObject parent, Vector3 position)
	{
		var go = Obj(id, parent);
		go.transform.position = position;
		Add<CircleCollider2D>(go, "radius", 2f);
		return Add<EnemySpawner>(go, "spawnerId", id, "enemyId", enemyId, "isQuestOnly", true, "maxEnemies", 3, "minLevel", 1, "levelModifier", 1f);
	}
}
