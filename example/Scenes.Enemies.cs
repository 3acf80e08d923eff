/*
 * Fills EnemyManager's database with four enemy kinds, each carrying a prefab with a body sprite
 * and three trigger circles. It then gives VFXSystem its lists of effects, pickups, skill casts,
 * tells and trails. BuildWorldEnemies adds a cat spawner and two collectible spawners under
 * Wildlife and registers them on every SceneInfo among the roots of Wildlife's scene. VfxClip
 * moves an effect's Animator from LateUpdate: a "play" trigger enters "vfx", which turns to
 * "empty" after length seconds.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;

// The enemies (prefabs and EnemyManager's database), the effects (VFXSystem's pooled effects,
// pickups, skill casts, warning circles and trails), the combat texts, and on the world map a
// spawner of roaming cats with a respawn timer plus a coin and an orb lying near the start.
// Animation events of enemies and the player are sent by the host (`send`); an effect's animator
// is run by VfxClip as its controller would.
public static partial class Scenes
{
	static void BuildEnemies(GameObject game, GameObject gui)
	{
		// The trailing strings are skill ids: the cat bandit has "cattrap_enemy" and the dragon
		// "fireball", the same names as two of the skill-cast effect prefabs below.
		Set(game.GetComponentInChildren<EnemyManager>(), "enemyDatabase", new List<StaticEnemyData> {
			EnemyKind("wolf", "Wolf", 30, 5, 6, 0), EnemyKind("cat_bandit", "CatBandit", 40, 8, 7, 5, "cattrap_enemy"),
			EnemyKind("dragon_minion", "DragonMinion", 80, 10, 9, 9), EnemyKind("dragon", "Dragon", 400, 20, 15, 15, "fireball") });

		// The tell prefab has two sprite children, the range circle and the duration circle.
		var tell = Engine.Prefab("EnemyTell");
		var range = Obj("Range", tell);
		var duration = Obj("Duration", tell);
		range.AddComponent<SpriteRenderer>();
		duration.AddComponent<SpriteRenderer>();
		Add<EnemyTell>(tell, "rangeCircle", range, "durationCircle", duration);
		// An info's id is its prefab's name.
		VFXSystem.VFXInfo Info(GameObject prefab, int size, bool follow = false)
			=> new VFXSystem.VFXInfo { id = prefab.name, prefab = prefab, initialSize = size, followCaster = follow };
		// Cast builds an effect prefab and adds the skill script T to it.
		GameObject Cast<T>(string name) where T : Component
		{
			var go = Vfx(name);
			go.AddComponent<T>();
			return go;
		}
		Add<VFXSystem>(Obj("VFXSystem", game),
			"vfxPrefabs", new List<GameObject> { Vfx("Basic Attack"), Vfx(VisualEffect.Dying), Vfx("hit_fire") },
			"collectiblePrefabs", new List<GameObject> { Pickup("ExpOrbCollectible", Collectible.Type.EXP), Pickup("GoldCoinCollectible", Collectible.Type.GOLD),
				Pickup("InvisibleGoldCoinCollectible", Collectible.Type.INVISIBLE_GOLD) },
			"skillCastVfxInfo", new List<VFXSystem.VFXInfo> { Info(Cast<SkillEffect>("fireball"), 2), Info(Cast<SkillEffect>("heal"), 2, true),
				Info(Cast<TrapSkill>("cattrap"), 2), Info(Cast<TrapSkill>("cattrap_enemy"), 2) },
			"collectibleTierCaps", new List<int> { 10, 50, 200 }, "collectibleTierSpawnCounts", new List<int> { 1, 3, 5 },
			"enemyTellInfos", new List<VFXSystem.VFXInfo> { new VFXSystem.VFXInfo { id = "tell_circle", prefab = tell, initialSize = 2 } },
			"trailInfos", new[] { Info(Vfx("Dust"), 4), Info(Vfx("WaterSplash"), 2) });
		Obj("CombatText", gui, true).AddComponent<CombatTextSystem>();
	}

	/// <summary>
	/// Every kind shares the same per-level multipliers, attack speed and time, move speed and
	/// behaviours; only the id, prefab, four base stats and skills differ (the wolf: 30 health, 5
	/// defence, 6 attack, 0 magic).
	/// </summary>
	static StaticEnemyData EnemyKind(string id, string prefab, int hp, int defence, int attack, int magic, params string[] skills)
		=> new StaticEnemyData {
			enemyId = id, enemyPrefab = EnemyPrefab(prefab), baseHealth = hp, baseDefence = defence, baseAttack = attack, baseMagic = magic,
			healthMultiplierPerLevel = 0.2f, defenceMultiplierPerLevel = 0.1f, attackMultiplierPerLevel = 0.15f, magicMultiplierPerLevel = 0.15f,
			baseAttackSpeed = 1, baseAttackTime = 1.5f, moveSpeed = 2, skills = skills, behaviourLowLOD = "idle", behaviourHighLOD = "chase" };

	/// <summary>
	/// Each enemy has its sprite under Body and three trigger circles as children: AttackRange
	/// radius 1, HitBox 0.4, Sensor 4.
	/// </summary>
	static GameObject EnemyPrefab(string name)
	{
		var go = Engine.Prefab(name);
		var body = Obj("Body", go);
		GameObject Part(string part, float radius)
		{
			var p = Obj(part, go);
			Add<CircleCollider2D>(p, "radius", radius, "isTrigger", true);
			return p;
		}
		var marker = Obj("QuestMarker", go);
		var circle = Obj("TargetingCircle", go);
		marker.AddComponent<SpriteRenderer>();
		circle.AddComponent<SpriteRenderer>();
		Add<Enemy>(go, "rb", go.AddComponent<Rigidbody2D>(), "animator", go.AddComponent<Animator>(), "enemyContainer", body,
			"bodySprites", new[] { Obj("Sprite", body).AddComponent<SpriteRenderer>() }, "questMarkerObj", marker, "targetingCircle", circle,
			"attackRangeObj", Part("AttackRange", 1f), "hitBoxObj", Part("HitBox", 0.4f), "sensorObj", Part("Sensor", 4f), "attack", new Attack());
		return go;
	}

	/// <summary>
	/// Each effect gets a sprite renderer, an animator and a VfxClip that advances that animator.
	/// </summary>
	static GameObject Vfx(string name)
	{
		var go = Engine.Prefab(name);
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<Animator>();
		go.AddComponent<VfxClip>();
		return go;
	}

	/// <summary>
	/// A pickup has a 0.3 circle collider and a Collectible with its type and animator.
	/// </summary>
	static GameObject Pickup(string name, Collectible.Type type)
	{
		var go = Engine.Prefab(name);
		go.AddComponent<SpriteRenderer>();
		Add<CircleCollider2D>(go, "radius", 0.3f);
		Add<Collectible>(go, "type", type, "animator", go.AddComponent<Animator>());
		return go;
	}

	static void BuildWorldEnemies()
	{
		var root = Obj("Wildlife");
		var area = Obj("spawner_cats", root);
		// The spawn area is a radius-2 circle at (8, -3); it holds up to 2 cat bandits, with
		// respawnTime 5.
		area.transform.position = new Vector3(8, -3);
		Add<CircleCollider2D>(area, "radius", 2f);
		var cats = Add<EnemySpawner>(area, "spawnerId", "spawner_cats", "enemyId", "cat_bandit", "maxEnemies", 2, "respawnTime", 5, "minLevel", 1, "levelModifier", 1f);
		CollectibleSpawner Coin(string name, Collectible.Type type, int value, Vector3 at)
		{
			var go = Obj(name, root);
			go.transform.position = at;
			return Add<CollectibleSpawner>(go, "type", type, "value", value);
		}
		var coins = new[] { Coin("coin", Collectible.Type.GOLD, 5, new Vector3(2, -1)), Coin("orb", Collectible.Type.EXP, 10, new Vector3(3, -1)) };
		// Every root of Wildlife's scene that has a SceneInfo gets the cat spawner appended to a
		// copy of its spawner array, and its collectible triggers replaced by the coin and the
		// orb; with no such root, neither spawner is registered.
		foreach (var r in root.scene.GetRootGameObjects())
		{
			var info = r.GetComponent<SceneInfo>();
			if (info == null) continue;
			info.enemySpawners = new List<EnemySpawner>(info.enemySpawners) { cats }.ToArray();
			info.collectibleTriggers = coins;
		}
	}
}

/// <summary>
/// An effect's animator controller (the stand-in has no clips): "play" enters the "vfx" state,
/// which lasts `length` seconds and then goes to "empty".
/// </summary>
public class VfxClip : MonoBehaviour
{
	/// <summary>
	/// Seconds the "vfx" state lasts.
	/// </summary>
	public float length = 0.5f;
	Animator animator;
	/// <summary>
	/// Seconds left in the current "vfx" state.
	/// </summary>
	float left;

	void Awake() => animator = GetComponent<Animator>();

	void LateUpdate()
	{
		// While the animator is disabled, the state neither starts nor ends.
		if (!animator.enabled) return;
		// The trigger is consumed, so one "play" starts one run, and a new one restarts the timer;
		// at 60 frames a second, length 0.5 ends after about 30 frames.
		if (animator.GetTrigger("play"))
		{
			animator.ResetTrigger("play");
			animator.Play("vfx");
			left = length;
		}
		else if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("vfx") && (left -= Time.deltaTime) <= 0)
			animator.Play("empty");
	}
}
