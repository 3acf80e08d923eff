using System.Collections.Generic;
using UnityEngine;
using UniRx;

/// <summary>
/// Runs the enemies of the active scene. It builds the world grid, fills it with the scene's
/// spawners when the scene is activated and moves its active window with the player. On a
/// spawner's SPAWN it takes an enemy of the spawner's kind from its pool (made from the kind's
/// prefab and initialised once), and on DESPAWN or DIED it hands the enemy back; it ticks the
/// enemies in use every frame.
/// </summary>
public class EnemyManager : MonoBehaviour
{
	[SerializeField] private WorldGridSettings gridSettings = new WorldGridSettings();
	[SerializeField] private List<StaticEnemyData> enemyDatabase = new List<StaticEnemyData>();

	private Transform container;
	private readonly Dictionary<string, List<Enemy>> pools = new Dictionary<string, List<Enemy>>();
	private readonly List<Enemy> activeEnemies = new List<Enemy>();
	private readonly List<Enemy> tickBuffer = new List<Enemy>();
	// Enemies between DIE and DIED: they finish dying and are handed back on DIED only.
	private readonly HashSet<Enemy> dying = new HashSet<Enemy>();
	// Handed-back enemies waiting for Cleanup, which removes them from their grid cell. It waits
	// for LateUpdate because a despawn can come while a cell walks its element list.
	private readonly List<Enemy> pendingCleanup = new List<Enemy>();
	private readonly Dictionary<string, EnemySpawner> spawners = new Dictionary<string, EnemySpawner>();
	private bool isGridActive;

	void Awake()
	{
		container = new GameObject("Enemies").transform;
		container.SetParent(transform, false);
	}

	void Start()
	{
		var gameData = Game.instance.gameData;
		gameData.world.grid = new WorldGrid(gridSettings);

		var stream = Game.gameStream;

		stream.EventsOfType<EnemySpawnerEvent>()
			.Where(e => e.type == EnemySpawnerEvent.EventType.SPAWN)
			.Subscribe(e => Spawn(e.spawner))
			.AddTo(this);

		var enemyEvents = stream.EventsOfType<EnemyEvent>();
		enemyEvents.Where(e => e.type == EnemyEvent.EventType.DESPAWN)
			.Subscribe(e =>
			{
				var enemy = e.enemy;
				// A despawn can be asked for more than once; dying enemies wait for DIED.
				if (!enemy.isActive || dying.Contains(enemy) || pendingCleanup.Contains(enemy))
					return;
				enemy.spawner.OnEnemyDespawned(enemy);
				Release(enemy);
			})
			.AddTo(this);

		enemyEvents.Where(e => e.type == EnemyEvent.EventType.DIE)
			.Subscribe(e =>
			{
				if (e.enemy.isActive)
					dying.Add(e.enemy);
			})
			.AddTo(this);

		enemyEvents.Where(e => e.type == EnemyEvent.EventType.DIED)
			.Subscribe(e =>
			{
				// Ignores a death whose enemy was already handed back with its scene.
				if (!dying.Remove(e.enemy))
					return;
				e.enemy.spawner.OnEnemyDied(e.enemy);
				Release(e.enemy);
			})
			.AddTo(this);

		var systemEvents = stream.EventsOfType<SystemEvent>();
		systemEvents.Where(e => e.type == SystemEvent.EventType.SCENE_INFO_LOADED)
			.Subscribe(e =>
			{
				foreach (var spawner in e.info.enemySpawners)
				{
					if (!string.IsNullOrEmpty(spawner.spawnerId))
						spawners[spawner.spawnerId] = spawner;
				}
			})
			.AddTo(this);

		systemEvents.Where(e => e.type == SystemEvent.EventType.SCENE_INFO_UNLOADED)
			.Subscribe(e =>
			{
				foreach (var spawner in e.info.enemySpawners)
				{
					EnemySpawner known;
					if (!string.IsNullOrEmpty(spawner.spawnerId) && spawners.TryGetValue(spawner.spawnerId, out known) && known == spawner)
						spawners.Remove(spawner.spawnerId);
				}
			})
			.AddTo(this);

		systemEvents.Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
			.Subscribe(e =>
			{
				var grid = Game.instance.gameData.world.grid;
				grid.Init(Game.instance.gameData.player.worldmap.position.Value);
				isGridActive = true;
				foreach (var spawner in e.info.enemySpawners)
				{
					grid.AddElement(spawner);
				}
			})
			.AddTo(this);

		systemEvents.Where(e => e.type == SystemEvent.EventType.SCENE_DEACTIVATED)
			.Subscribe(e => ReleaseAll())
			.AddTo(this);

		gameData.player.worldmap.position.Subscribe(p =>
		{
			if (isGridActive)
				Game.instance.gameData.world.grid.UpdatePlayerPosition(p);
		}).AddTo(this);
	}

	/// <summary>
	/// The spawner with this quest spawner id among the loaded scenes, or null.
	/// </summary>
	public EnemySpawner GetSpawner(string spawnerId)
	{
		EnemySpawner spawner;
		spawners.TryGetValue(spawnerId, out spawner);
		return spawner;
	}

	void Update()
	{
		Tick(false);
	}

	void FixedUpdate()
	{
		Tick(true);
	}

	// Ticks a copy of the enemies in use: a tick can hand an enemy back or spawn another.
	private void Tick(bool isFixedStep)
	{
		if (Game.instance.IsPaused)
			return;

		float dt = Time.deltaTime;
		tickBuffer.Clear();
		tickBuffer.AddRange(activeEnemies);
		foreach (var enemy in tickBuffer)
		{
			if (!enemy.isActive || pendingCleanup.Contains(enemy))
				continue;
			if (isFixedStep)
				enemy.FixedUpdateEnemy(dt);
			else
				enemy.UpdateEnemy(dt);
		}
	}

	void LateUpdate()
	{
		FlushCleanup();
	}

	/// <summary>
	/// Places an enemy of the spawner's kind in the spawn area at max(minLevel, player level *
	/// levelModifier), reports it to the spawner and adds it to the grid.
	/// </summary>
	private void Spawn(EnemySpawner spawner)
	{
		var staticData = enemyDatabase.Find(d => d.enemyId == spawner.enemyId);
		if (staticData == null)
		{
			Debug.LogErrorFormat("EnemyManager - no enemy data for enemyId {0}", spawner.enemyId);
			return;
		}

		var enemy = GetFromPool(staticData);
		int playerLevel = Game.instance.gameData.player.progression.level.Value;
		enemy.SetData(Mathf.Max(spawner.minLevel, Mathf.RoundToInt(playerLevel * spawner.levelModifier)));

		Vector3 position = spawner.GetRandomPointInSpawner();
		enemy.gameObject.SetActive(true);
		enemy.transform.position = position;
		enemy.rb.position = position;
		// Set while the enemy has no cell, so the grid is not asked to move it yet.
		enemy.data.worldmap.position.Value = position;

		enemy.spawner = spawner;
		enemy.isActive = true;
		enemy.OnActivate();
		enemy.Show();
		activeEnemies.Add(enemy);

		// Reported before the grid tells the enemy its cell, which may despawn it at once.
		spawner.OnEnemySpawned(enemy);
		Game.instance.gameData.world.grid.AddElement(enemy);
	}

	private Enemy GetFromPool(StaticEnemyData staticData)
	{
		List<Enemy> pool;
		if (!pools.TryGetValue(staticData.enemyId, out pool))
		{
			pool = new List<Enemy>();
			pools.Add(staticData.enemyId, pool);
		}

		for (int i = 0; i < pool.Count; i++)
		{
			if (!pool[i].isActive)
				return pool[i];
		}

		var go = Instantiate(staticData.enemyPrefab);
		go.transform.SetParent(container, false);
		go.SetActive(true);
		var enemy = go.GetComponent<Enemy>();
		// Init only once per instance: Enemy.Start subscribes to the data it creates.
		enemy.Init(staticData);
		pool.Add(enemy);
		return enemy;
	}

	private void Release(Enemy enemy)
	{
		enemy.OnDeactivate();
		activeEnemies.Remove(enemy);
		pendingCleanup.Add(enemy);
	}

	private void FlushCleanup()
	{
		for (int i = 0; i < pendingCleanup.Count; i++)
		{
			pendingCleanup[i].Cleanup();
			pendingCleanup[i].gameObject.SetActive(false);
		}
		pendingCleanup.Clear();
	}

	/// <summary>
	/// The scene is leaving: every enemy goes back to its pool and the grid is emptied.
	/// </summary>
	private void ReleaseAll()
	{
		isGridActive = false;

		foreach (var enemy in activeEnemies.ToArray())
		{
			if (dying.Remove(enemy))
				enemy.spawner.OnEnemyDied(enemy);
			else
				enemy.spawner.OnEnemyDespawned(enemy);
			Release(enemy);
		}
		dying.Clear();
		FlushCleanup();

		Game.instance.gameData.world.grid.Reset();
	}
}
