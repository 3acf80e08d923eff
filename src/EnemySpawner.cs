/*
 * Keeps a target count of enemies for an area and requests each spawn by publishing an event.
 * OnEnemySpawned, OnEnemyDespawned and OnEnemyDied keep the enemies list in step. spawnCount is
 * the target. Missing enemies are requested when the grid cell activates, when SpawnAll runs, or
 * on quest activation. Update raises the target by one every respawnTime seconds, up to
 * maxEnemies. Quest-only spawners hold zero until Activate.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class EnemySpawner : MonoBehaviour, IWorldGridCellElement
{
    /// <summary>
    /// Whether the owning grid cell is active. Activate requests spawns only while this is true.
    /// </summary>
    public bool isCellActive;

    private Transform cachedTransform;

    public string enemyId;
    public int maxEnemies;
    public int respawnTime;
    public int minLevel;

    [Tooltip(
        "This value is multiplied with the player's level, and used as the level of the enemy if it is greater than the min level.")]
    public float levelModifier;

    /// <summary>
    /// Unpaused seconds since the last timed respawn; reset to zero after each one.
    /// </summary>
    private float elapsed;

    private Collider2D spawnArea;

    [Header("Quest")] public string spawnerId;
    public bool isQuestOnly;
    public bool isQuestActivated;
    /// <summary>
    /// Target number of enemies. The number still missing is spawnCount minus enemies.Count.
    /// </summary>
    public int spawnCount;

    [Header("Debug Info")] public List<Enemy> enemies = new List<Enemy>();

    public WorldGridCell cell { get; set; }

    public Vector3 GetPosition()
    {
        return cachedTransform.position;
    }

    public void OnGridCellBecameActive()
    {
        isCellActive = true;

        // A quest-only spawner is shown only after Activate has set isQuestActivated.
        if (!isQuestOnly) gameObject.SetActive(true);
        if (isQuestActivated) gameObject.SetActive(true);

        // Example: spawnCount 3 with 1 listed enemy requests 2 spawns. A zero or negative
        // difference requests none.
        var spawns = spawnCount - enemies.Count;
        for (var i = 0; i < spawns; ++i)
        {
            SpawnEnemy();
        }
    }

    public void OnGridCellBecameInactive()
    {
        isCellActive = false;

        if (!isQuestOnly) gameObject.SetActive(false);

        if (isQuestActivated)
        {
            isCellActive = false;
            gameObject.SetActive(false);
        }

        // Iterates a copy, so the list may change while enemies despawn. Only enemies whose own
        // cell is inactive are despawned.
        foreach (var enemy in enemies.ToArray())
        {
            if (!enemy.isCellActive)
            {
                enemy.Despawn();
            }
        }
    }

    public void OnGridCellReset()
    {
        isCellActive = false;
    }

    public bool isQuestObjective { get; private set; }

    private void Awake()
    {
        cachedTransform = transform;
        spawnArea = GetComponent<Collider2D>();
        spawnArea.isTrigger = true;
        isQuestObjective = false;

        // Regular spawners aim for maxEnemies from the start; quest-only ones aim for zero until
        // Activate.
        spawnCount = !isQuestOnly ? maxEnemies : 0;
    }

    private void Update()
    {
        if (Game.instance.IsPaused) return;

        // Example: respawnTime 5 with spawnCount 2 and maxEnemies 4 adds one spawn every 5
        // unpaused seconds until the count reaches 4. A respawnTime of 0 turns timed respawns off.
        if (respawnTime > 0 && spawnCount < maxEnemies)
        {
            elapsed += Time.deltaTime;
            if (elapsed >= respawnTime)
            {
                spawnCount++;
                SpawnEnemy();

                elapsed = 0;
            }
        }
    }

    private void SpawnEnemy()
    {
        Game.gameStream.Publish(new EnemySpawnerEvent {type = EnemySpawnerEvent.EventType.SPAWN, spawner = this});
    }

    public void SpawnAll()
    {
        var spawns = spawnCount - enemies.Count;
        for (var i = 0; i < spawns; ++i)
        {
            SpawnEnemy();
        }
    }

    public void OnEnemySpawned(Enemy enemy)
    {
        enemies.Add(enemy);
        enemy.SetIsQuestObjective(isQuestObjective);
    }

    public void OnEnemyDespawned(Enemy enemy)
    {
        enemies.Remove(enemy);
    }

    public void OnEnemyDied(Enemy enemy)
    {
        // Lowering the target lets Update replace this enemy after respawnTime.
        spawnCount--;

        enemies.Remove(enemy);
        // Without timed respawns, the spawner announces it is cleared once its last listed enemy
        // dies.
        if (respawnTime == 0 && enemies.Count == 0)
        {
            Game.gameStream.Publish(new EnemySpawnerEvent
            {
                type = EnemySpawnerEvent.EventType.CLEARED,
                spawner = this
            });
        }
    }

    public Vector2 GetRandomPointInSpawner()
    {
        // The shape is chosen by collider type. Any other collider type returns the spawner's own
        // position.
        var point = transform.position;

        var circleCollider = spawnArea as CircleCollider2D;
        if (circleCollider)
        {
            var spawn = Random.insideUnitCircle * circleCollider.radius;

            point.x += spawn.x;
            point.y += spawn.y;
        }

        var boxCollider = spawnArea as BoxCollider2D;
        if (boxCollider)
        {
            // Random.value - .5 spans -0.5 to 0.5, so a box width of 4 gives offsets from -2 to 2.
            var deltaX = (Random.value - .5f) * boxCollider.size.x;
            var deltaY = (Random.value - .5f) * boxCollider.size.y;

            point.x += deltaX;
            point.y += deltaY;
        }

        var polygonCollider = spawnArea as PolygonCollider2D;
        if (polygonCollider)
        {
            if (!polygonCollider.gameObject.activeInHierarchy)
            {
                return point;
            }

            // Draws points inside the polygon's world-space bounds until one lies inside the
            // polygon. The active check above comes first because OverlapPoint does not report
            // hits on an inactive collider.
            var locationFound = false;
            var point2d = Vector2.zero;
            while (!locationFound)
            {
                point2d.x = Random.Range(polygonCollider.bounds.min.x, polygonCollider.bounds.max.x);
                point2d.y = Random.Range(polygonCollider.bounds.min.y, polygonCollider.bounds.max.y);

                locationFound = polygonCollider.OverlapPoint(point2d);
            }

            // Polygon samples are already world coordinates, so they replace the position instead
            // of offsetting it.
            point.x = point2d.x;
            point.y = point2d.y;
        }

        return point;
    }

    public void Activate()
    {
        enabled = true;
        isQuestActivated = true;
        SetIsQuestObjective(true);
        // Sets the full target at once. Spawns are requested now only if the cell is active;
        // otherwise OnGridCellBecameActive requests them later.
        spawnCount = maxEnemies;
        if (isCellActive)
        {
            var spawns = spawnCount - enemies.Count;
            for (var i = 0; i < spawns; ++i)
            {
                SpawnEnemy();
            }
        }
    }

    public void Deactivate()
    {
        isQuestActivated = false;
        // A zero target stops Update from respawning, and disabling the component stops Update
        // altogether.
        spawnCount = 0;

        foreach (var enemy in enemies.ToArray())
        {
            enemy.Despawn();
        }

        enabled = false;
    }

    /// <summary>
    /// Pushes the flag to every listed enemy and stores it, so OnEnemySpawned applies it to later
    /// spawns.
    /// </summary>
    public void SetIsQuestObjective(bool isQuestObjective)
    {
        this.isQuestObjective = isQuestObjective;
        foreach (var enemy in enemies)
        {
            enemy.SetIsQuestObjective(isQuestObjective);
        }
    }
}
