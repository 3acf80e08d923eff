/*
 * Pools and plays the game's on-screen effects: hit and death effects, pickups, skill-cast
 * effects, enemy tells and movement trails. Awake builds one ObjectPool per configured prefab and
 * caches each new instance's renderers, animator or Collectible in dictionaries that every play
 * method reads. The pool callbacks park instances under containers at a far-off point. Start
 * subscribes to the game event stream, so combat results, deaths and scene switches spawn or reset
 * effects without direct calls. Most play methods take an instance, place, flip and sort it, then
 * run ShowVFX, whose animator toggling is what the animator-based pools read as active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using DG.Tweening;

public class VFXSystem : MonoBehaviour
{
    /// <summary>
    /// Every container is placed here, so a pooled object whose local position is reset to zero
    /// sits at this point, far from the playable area.
    /// </summary>
    private static Vector3 homePosition = new Vector3(-10000, -10000, 0);

    /// <summary>
    /// Inspector entry: enemy tells are keyed by id, skill-cast pools by the prefab's name,
    /// followCaster is read by PlaySkill, and initialSize becomes the pool's starting size.
    /// </summary>
    [System.Serializable]
    public class VFXInfo
    {
        public string id;
        public GameObject prefab;
        public bool followCaster = false;
        public int initialSize;
    }

    /// <summary>
    /// Set by the most recent Awake; Start reaches PlayCollectible through it.
    /// </summary>
    public static VFXSystem current;

    /// <summary>
    /// Pools are keyed by prefab name, and Play(int) indexes this list, so both the names and the
    /// order matter to callers.
    /// </summary>
    public List<GameObject> vfxPrefabs;
    private Dictionary<string, ObjectPool> vfxPools = new Dictionary<string, ObjectPool>();

    public List<GameObject> collectiblePrefabs;
    /// <summary>
    /// Keyed by the Collectible type on each prefab; two prefabs of the same type make
    /// Dictionary.Add throw in Awake.
    /// </summary>
    private Dictionary<Collectible.Type, ObjectPool> collectiblePools = new Dictionary<Collectible.Type, ObjectPool>();

    public List<VFXInfo> skillCastVfxInfo;
    private Dictionary<string, ObjectPool> skillCastVfxPools = new Dictionary<string, ObjectPool>();

    /// <summary>
    /// Read together with collectibleTierSpawnCounts by index in GetCollectibleSpawnCount, so the
    /// counts list must be at least as long as this one.
    /// </summary>
    public List<int> collectibleTierCaps;
    public List<int> collectibleTierSpawnCounts;

    public List<VFXInfo> enemyTellInfos;
    private Dictionary<string, ObjectPool> enemyTellPools = new Dictionary<string, ObjectPool>();

    /// <summary>
    /// Must equal the name of a prefab in vfxPrefabs, because Play looks pools up by that name.
    /// </summary>
    private string basicAttackId = "Basic Attack";
    private string cattrapSkillId = "cattrap";
    private string cattrapEnemySkillId = "cattrap_enemy";

    [SerializeField]
    private VFXInfo[] trailInfos;
    /// <summary>
    /// Values map to trailInfos by position, since Awake casts each array index to this enum: Dust
    /// is entry 0, WaterSplash entry 1.
    /// </summary>
    public enum VFXTrail
    {
        Dust,
        WaterSplash,
    }
    private Dictionary<VFXTrail, ObjectPool> trailPools = new Dictionary<VFXTrail, ObjectPool>();

    /// <summary>
    /// Shared by the effect, collectible, skill-cast and trail pools, keyed by pooled instance;
    /// enemy tells are never added.
    /// </summary>
    private Dictionary<GameObject, SpriteRenderer[]> cachedRenderers = new Dictionary<GameObject, SpriteRenderer[]>();
    private Dictionary<GameObject, Animator> cachedAnimators = new Dictionary<GameObject, Animator>();
    private Dictionary<GameObject, Collectible> cachedCollectible = new Dictionary<GameObject, Collectible>();

    private Vector3 v3zero = new Vector3(0, 0, 0);

    /// <summary>
    /// Animator state and trigger names are hashed once in Awake so the per-frame checks compare
    /// integers.
    /// </summary>
    private int emptyStateHash;
    private int stopHash;
    private int vfxTriggerHash;
    private int vfxStateHash;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        // Set first so that code reached through the current field from Start finds this instance.
        VFXSystem.current = this;

        emptyStateHash = Animator.StringToHash("empty");
        vfxStateHash = Animator.StringToHash("vfx");
        vfxTriggerHash = Animator.StringToHash("play");
        stopHash = Animator.StringToHash("stop");

        var vfxContainer = new GameObject("VFX Container");
        vfxContainer.transform.SetParent(gameObject.transform, true);
        // The container copies the world camera's rotation, so its children face the same way as
        // the camera, and it sits at homePosition.
        vfxContainer.transform.SetPositionAndRotation(homePosition, Game.instance.worldCamera.transform.rotation);

        for (var i = 0; i < this.vfxPrefabs.Count; i++)
        {
            var prefab = this.vfxPrefabs[i];
            // Sixteen instances are made up front, and canGrow lets the pool add more.
            this.vfxPools.Add(prefab.name, ObjectPool.Create(prefab, new ObjectPool.Settings
            {
                initialSize = 16,
                canGrow = true,
                OnCreate = (obj) =>
                {
                    // The true argument also collects renderers on inactive children, so they get
                    // the VFX layer before they are ever shown.
                    var sprites = obj.GetComponentsInChildren<SpriteRenderer>(true);
                    Formula.UpdateRendererMaterial(ref sprites);
                    for (var j = 0; j < sprites.Length; j++)
                    {
                        sprites[j].sortingLayerName = SortingLayerNames.VFX;
                    }
                    // Passing false keeps the prefab's local transform, so the instance starts at
                    // the container origin in the container's rotation.
                    obj.transform.SetParent(vfxContainer.transform, false);
                    cachedRenderers.Add(obj, sprites);
                    var animator = obj.GetComponentInChildren<Animator>();
                    // A new instance starts with its animator off, which is exactly what IsActive
                    // below reads as free.
                    animator.enabled = false;
                    cachedAnimators.Add(obj, animator);
                },
                IsActive = (obj) =>
                {
                    // The entry exists because OnCreate cached it; an object counts as active only
                    // while ShowVFX has its animator enabled.
                    Animator animator;
                    cachedAnimators.TryGetValue(obj, out animator);
                    return animator.enabled;
                },
                OnReset = (obj) => {
                    // A zero local position puts the instance back at homePosition.
                    obj.transform.localPosition = v3zero;
                }
            }));
        }

        for (var i = 0; i < this.collectiblePrefabs.Count; i++)
        {
            var prefab = this.collectiblePrefabs[i];
            // Each collectible prefab must carry a Collectible component, since its type becomes
            // the pool key.
            var prefabType = prefab.GetComponent<Collectible>().type;
            collectiblePools.Add(prefabType, ObjectPool.Create(prefab, new ObjectPool.Settings
            {
                initialSize = 5,
                canGrow = true,
                OnCreate = (obj) =>
                {
			        obj.transform.SetParent(vfxContainer.transform, false);
                    var sprites = obj.GetComponentsInChildren<SpriteRenderer>(true);
                    for (var j = 0; j < sprites.Length; j++)
                    {
                        sprites[j].sortingLayerName = SortingLayerNames.WorldAssets;
                    }
                    cachedRenderers.Add(obj, sprites);
                    var collectible = obj.GetComponent<Collectible>();
                    cachedCollectible.Add(obj, collectible);
                    // Collectible pools judge activity from Collectible.isActive rather than the
                    // animator, so disabling the animator here only stops playback.
                    collectible.animator.enabled = false;
                },
                IsActive = (obj) =>
                {
                    Collectible collectible;
                    cachedCollectible.TryGetValue(obj, out collectible);
                    return collectible.isActive;
                },
                OnReset = (obj) =>
                {
                    // Reset and Return do the same work: clear the collectible and move it back to
                    // the container origin.
                    Collectible collectible;
                    cachedCollectible.TryGetValue(obj, out collectible);
                    collectible.Reset();
                    collectible.cachedTransform.localPosition = v3zero;
                },
                OnReturn = (obj) =>
                {
                    Collectible collectible;
                    cachedCollectible.TryGetValue(obj, out collectible);
                    collectible.Reset();
                    collectible.cachedTransform.localPosition = v3zero;
                }
            }));
        }

        // The position is set before SetParent with true keeps the world position, so this
        // container also sits at homePosition but keeps its own default rotation.
        var noRotateVfxContainer = new GameObject("VFX Container (No Rotation)");
        noRotateVfxContainer.transform.position = homePosition;
        noRotateVfxContainer.transform.SetParent(gameObject.transform, true);

        for (var i = 0; i < this.skillCastVfxInfo.Count; i++)
        {
            var vfxInfo = this.skillCastVfxInfo[i];
            // Keyed by prefab name, not VFXInfo.id; PlaySkill looks up and searches
            // skillCastVfxInfo by that same name.
            this.skillCastVfxPools.Add(vfxInfo.prefab.name, ObjectPool.Create(vfxInfo.prefab, new ObjectPool.Settings
            {
                initialSize = vfxInfo.initialSize,
                canGrow = true,
                OnCreate = (obj) =>
                {
                    var sprites = obj.GetComponentsInChildren<SpriteRenderer>(true);
                    Formula.UpdateRendererMaterial(ref sprites);
                    for (var j = 0; j < sprites.Length; j++)
                    {
                        var sprite = sprites[j];
                        // HACK for dragon burrow: re-order range indicator so that it appears at the back.
                        if (sprite.sortingLayerName == SortingLayerNames.Roads)
                        {
                            sprite.sortingLayerName = SortingLayerNames.WorldAssets;
                            sprite.sortingOrder = SortingLayerOrder.SkillRange;
                        }
                        else
                        {
                            sprite.sortingLayerName = SortingLayerNames.VFX;
                        }
                    }
                    // Skill-cast instances go under the container without camera rotation, so
                    // their rotation is the world's.
                    obj.transform.SetParent(noRotateVfxContainer.transform, false);

                    cachedRenderers.Add(obj, sprites);
                    var animator = obj.GetComponentInChildren<Animator>();
                    animator.enabled = false;
                    cachedAnimators.Add(obj, animator);
                },
                IsActive = (obj) =>
                {
                    Animator animator;
                    cachedAnimators.TryGetValue(obj, out animator);
                    return animator.enabled;
                },
                OnReset = (obj) => {
                    obj.transform.localPosition = v3zero;
                    // Note: position is set by Game Controller or whoever plays the vfx.
                }
            }));
        }

        foreach (var info in this.enemyTellInfos)
        {
            // Tell pools are keyed by info.id and cache nothing; activity is simply whether the
            // GameObject is active.
            this.enemyTellPools.Add(info.id, ObjectPool.Create(info.prefab, new ObjectPool.Settings
            {
                initialSize = info.initialSize,
                canGrow = true,
                OnCreate = (obj) =>
                {
                    obj.transform.SetParent(noRotateVfxContainer.transform, false);
                    obj.SetActive(false);  // pool gameObject created by prefab is active. need to deactive it. Otherwise 'OnCreate' is called immediately, and it caches the inactive fields.
                },
                IsActive = (obj) =>
                {
                    return obj.activeInHierarchy;
                },
                OnReset = (obj) =>
                {
                    // Deactivating is all the reset does; ReturnTell also frees a tell by
                    // deactivating it.
                    obj.SetActive(false);
                }
            }));
        }

        // Unlike the two containers above, this one is not a child of this object and is kept
        // across scene loads, so trail instances outlive a scene change.
        var trailContainer = new GameObject("VFX Trails");
        trailContainer.transform.position = homePosition;
        GameObject.DontDestroyOnLoad(trailContainer);
        for (var i = 0; i < this.trailInfos.Length; i++)
        {
            var info = this.trailInfos[i];
            // The array index becomes the enum key, which ties trailInfos order to the VFXTrail
            // declaration.
            this.trailPools.Add((VFXTrail)i, ObjectPool.Create(info.prefab, new ObjectPool.Settings
            {
                initialSize = info.initialSize,
                canGrow = true,
                OnCreate = (obj) =>
                {
                    var sprites = obj.GetComponentsInChildren<SpriteRenderer>(true);
                    Formula.UpdateRendererMaterial(ref sprites);
                    for (var j = 0; j < sprites.Length; j++)
                    {
                        sprites[j].sortingLayerName = SortingLayerNames.WorldAssets;
                    }
                    obj.transform.SetParent(trailContainer.transform, false);
                    cachedRenderers.Add(obj, sprites);
                    var animator = obj.GetComponentInChildren<Animator>();
                    animator.enabled = false;
                    cachedAnimators.Add(obj, animator);
                },
                IsActive = (obj) =>
                {
                    Animator animator;
                    cachedAnimators.TryGetValue(obj, out animator);
                    return animator.enabled;
                },
                OnReset = (obj) => {}
            }));
        }
    }

    // Start is called just before any of the Update methods is called the first time.
    void Start()
    {
        var gameStream = Game.gameStream;

        // A resolved basic attack plays the basic-attack effect on the target's hitbox, sorted
        // from the target's y position.
        gameStream.EventsOfType<CombatEvent>()
            .Where((e) => e.type == CombatEvent.EventType.RESOLVE_ATTACK)
            .Subscribe((e) => {
                // Range with int arguments excludes the upper bound, so the rotation is a whole
                // number of degrees from 0 to 359.
                var vfxRotation = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
                Play(basicAttackId, e.target.GetHitbox().transform.position, vfxRotation, false, Formula.GetSortingOrder(e.target.GetPosition().y));
            });

        gameStream.EventsOfType<CombatEvent>()
            .Where((e) => e.type == CombatEvent.EventType.RESOLVE_SKILL)
            .Subscribe((e) => {
                // One hit effect is played per target; skills with no hitVfxId show nothing.
                for (var i = 0; i < e.targets.Count; i++)
                {
                    if (!string.IsNullOrEmpty(e.skill.data.hitVfxId))
                    {
                        var target = e.targets[i];
                        // Turns an effect authored facing +x toward the target; a target straight
                        // above its source gives 90 degrees about z.
                        var vfxRotation = Quaternion.FromToRotation(Vector3.right, target.GetPosition() - e.source.GetPosition());
                        Play(e.skill.data.hitVfxId, target.GetHitbox().transform.position, vfxRotation, false, Formula.GetSortingOrder(target.GetPosition().y));
                    }
                }
            });

        gameStream.EventsOfType<CombatEvent>()
            .Where((e) => e.type == CombatEvent.EventType.END)
            .Subscribe((ce) => {
                // The as cast yields null for losers that are not Enemy, and Unity's bool test
                // also rejects destroyed objects.
                var enemy = ce.loser as Enemy;
                if (enemy) // make sure the loser is a battle enemy.
                {
                    // Dragons are found by prefab name prefix, non-boss dragons by enemy id
                    // prefix; the two choose between fade durations.
                    var isDragon = StringUtils.StartsWith(enemy.staticData.enemyPrefab.name, EnemyType.Dragon);
                    var isNonBoss = StringUtils.StartsWith(enemy.staticData.enemyId, EnemyType.NonBossDragonId);

                    if (isDragon)
                    {
                        float fadeDur = isNonBoss ? Game.instance.staticGameData.values.visuals.nonBossDyingFadeDuration : Game.instance.staticGameData.values.visuals.bossDyingFadeDuration;
                        // Ten bursts per second of fade: a fadeDur of 1.5 gives 15 bursts, each
                        // delayed a random 0 to 1.5 seconds and jittered up to 1 unit in x and
                        // 0.75 in y.
                        for (int i = 0; i < 10 * fadeDur; i++)
                        {
                            // pos is declared inside the loop, so each delayed callback keeps its
                            // own jittered position.
                            var pos = ce.loser.GetHitbox().transform.position;
                            pos.x += Random.value * 2 - 1;
                            pos.y += Random.value * 1.5f - 0.75f;

                            Observable.Timer(System.TimeSpan.FromSeconds(Random.value * fadeDur))
                                .Subscribe(_ => {
                                    Game.instance.audioManager.PlayEffect(SoundEffect.DragonDeath);
                                    // Sorting one above the burst's y order, and Play adds one
                                    // more, keeps the bursts in front of the dragon.
                                    Play(VisualEffect.Dying, pos, false, Formula.GetSortingOrder(pos.y) + 1);
                                    // random shake
                                    gameStream.Publish(new GBCameraEvent()
                                    {
                                        type = GBCameraEvent.EventType.Shake,
                                        info = new GBCameraEvent.EventInfo()
                                        {
                                            strength = "light",
                                        }
                                    });
                                });
                        }
                    }
                    else if (!StringUtils.StartsWith(enemy.staticData.enemyPrefab.name, EnemyType.Cat))
                    {
                        // Non-dragon enemies get a single dying effect and sound; enemies whose
                        // prefab name starts with the cat prefix get neither.
                        Game.instance.audioManager.PlayEffect(SoundEffect.EnemyDeath);
                        Play(VisualEffect.Dying, ce.loser.GetHitbox().transform.position, false, Formula.GetSortingOrder(ce.loser.GetPosition().y));
                    }
                }
            });

        gameStream.EventsOfType<SystemEvent>()
            .Where((e) => e.type == SystemEvent.EventType.SCENE_DEACTIVATED)
            .Subscribe((e) => {
                // Leaving a scene resets every collectible pool.
                foreach (var pool in collectiblePools.Values)
                {
                    pool.Reset();
                }
            });

        gameStream.EventsOfType<SystemEvent>()
            .Where((e) => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
            .Subscribe((e) => {
                // Entering a scene spawns a collectible for each trigger that has not already been
                // collected.
                for (var i = 0; i < e.info.collectibleTriggers.Length; i++)
                {
                    var spawner = e.info.collectibleTriggers[i];
                    if (!spawner.isCollected)
                    {
                        VFXSystem.current.PlayCollectible(spawner);
                    }
                }
            })
            .AddTo(this);
    }


    /// <summary>
    /// Looks up the pool by prefab name and does nothing if the name is unknown or the pool returns
    /// no instance.
    /// </summary>
    public void Play(string name, Vector3 position, Quaternion rotation, bool flipped, int sortingOrder)
    {
        ObjectPool vfxPool;
        this.vfxPools.TryGetValue(name, out vfxPool);
        if (vfxPool != null)
        {
            var vfx = vfxPool.Get();
            if (vfx == null)
            {
                return;
            }

            // The rotation is local, so for instances under the camera-rotated container it adds
            // to the camera's rotation.
            vfx.transform.localRotation = rotation;
            if (flipped)
            {
                Flip(vfx);
            }
            else
            {
                Unflip(vfx);
            }
            vfx.transform.position = position;

            SpriteRenderer[] srs;
            if (cachedRenderers.TryGetValue(vfx, out srs))
            {
                for (int i = 0; i < srs.Length; i++)
                {
                    // Renderers go one above the given order; an order of 40 from the target's y
                    // gives 41.
                    srs[i].sortingOrder = sortingOrder + 1;
                }
            }

            // ShowVFX plays the animation and marks the instance free again when it ends.
            StartCoroutine(ShowVFX(vfx));
        }
    }

    /// <summary>
    /// Same as the full overload with no rotation; the default order of 1 gives renderers order 2.
    /// </summary>
    public void Play(string name, Vector3 position, bool flipped = false, int sortingOrder = 1)
    {
        Play(name, position, Quaternion.identity, flipped, sortingOrder);
    }

    /// <summary>
    /// Spawns a scene-placed collectible at its spawner at half scale and links it back to the
    /// spawner.
    /// </summary>
    public void PlayCollectible(CollectibleSpawner spawner)
    {
        ObjectPool vfxPool;
        if (this.collectiblePools.TryGetValue(spawner.type, out vfxPool))
        {
            var vfx = vfxPool.Get();
            if (vfx == null)
            {
                return;
            }

            Collectible collectible;
            if (cachedCollectible.TryGetValue(vfx, out collectible))
            {
                collectible.transform.position = spawner.transform.position;
                collectible.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                collectible.spawner = spawner;

                float goldMultiplier = 1;
                // With the LevelOne modifier, gold and invisible gold are scaled by the configured
                // multiplier.
                if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.LevelOne))
                    if (spawner.type == Collectible.Type.GOLD || spawner.type == Collectible.Type.INVISIBLE_GOLD)
                        goldMultiplier = Game.instance.staticGameData.values.mewGameConfig.goldMultiplier;
                // RoundToInt sends halves to the even integer, so a value of 7 at a multiplier of
                // 1.5 gives 10.5 and then 10.
                collectible.value = Mathf.RoundToInt(spawner.value * goldMultiplier);
                collectible.Show();

                SpriteRenderer[] srs;
                if (cachedRenderers.TryGetValue(vfx, out srs))
                {
                    for (int i = 0; i < srs.Length; i++)
                    {
                        // One order from the collectible's y position, with no extra offset.
                        srs[i].sortingOrder = Formula.GetSortingOrder(vfx.transform.position.y);
                    }
                }

                // Registered with the world grid straight away, unlike the animated overload,
                // which waits for its tween to finish.
                Game.instance.gameData.world.grid.AddElement(collectible);
            }
        }
    }

    /// <summary>
    /// Spawns a dropped collectible that pops out near a point after a short random delay, then
    /// becomes collectible.
    /// </summary>
    public void PlayCollectible(Collectible.Type type, Vector3 position, int value, bool randomize = true)
    {
        ObjectPool vfxPool;
        if (this.collectiblePools.TryGetValue(type, out vfxPool))
        {
            var vfx = vfxPool.Get();
            // vfx pool is full, so skip.
            if (vfx == null)
            {
                return;
            }

            Collectible collectible;
            if (cachedCollectible.TryGetValue(vfx, out collectible))
            {
                float goldMultiplier = 1;
                if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.LevelOne))
                    if (type == Collectible.Type.GOLD || type == Collectible.Type.INVISIBLE_GOLD)
                        goldMultiplier = Game.instance.staticGameData.values.mewGameConfig.goldMultiplier;
                collectible.value = Mathf.RoundToInt(value * goldMultiplier);
                collectible.Show();
                // The collider stays off until the move tween finishes, so the pickup cannot be
                // collected mid-flight.
                collectible.cachedCollider.enabled = false;

                // A random delay of up to 0.3 seconds staggers several drops spawned on the same
                // frame.
                Observable.Timer(System.TimeSpan.FromSeconds(Random.value * 0.3f))
                    .Subscribe(_ => {
                        // move to target location
                        collectible.cachedTransform.position = position;
                        // With randomize off the collectible lands exactly on position; otherwise
                        // up to 0.5 units away, with z flattened so it stays in the 2D plane.
                        Vector3 localOffset = randomize ? UnityEngine.Random.insideUnitSphere * 0.5f : v3zero;
                        localOffset.z = 0;

                        // Kills tweens still running on this transform from an earlier use before
                        // starting new ones.
                        collectible.cachedTransform.DOKill();
                        collectible.cachedTransform.DOBlendableMoveBy(localOffset, 0.3f)
                            .SetEase(Ease.OutExpo)
                            .OnUpdate(() => {
                                // Sorting follows the y position on every tween step, because the
                                // collectible moves vertically.
                                float posY = collectible.cachedTransform.position.y;
                                for (int i = 0; i < collectible.cachedRenderers.Length; i++)
                                {
                                    collectible.cachedRenderers[i].sortingOrder = Formula.GetSortingOrder(posY);
                                }
                            })
                            .OnComplete(() =>
                            {
                                // Only on completion does the collectible become collectible and
                                // enter the world grid.
                                collectible.cachedCollider.enabled = true;
                                Game.instance.gameData.world.grid.AddElement(collectible);
                            });

                        // animate scale
                        collectible.cachedTransform.localScale = v3zero;
                        collectible.cachedTransform.DOScale(0.5f, 0.15f);
                    });
            }
        }
    }

    /// <summary>
    /// Runs one play cycle: enable the animator, fire the play trigger, wait while layer 0 stays in
    /// the vfx state, then disable the animator so the pool sees the instance as free.
    /// </summary>
    IEnumerator ShowVFX(GameObject vfx)
    {
        Animator animator;
        this.cachedAnimators.TryGetValue(vfx, out animator);
        animator.enabled = true;
        // The trigger is set only once the animator has initialized after being enabled.
        yield return new WaitUntil(() => animator.isInitialized);
        animator.SetTrigger(vfxTriggerHash);
        // Waiting to the end of the frame lets the trigger move the animator into the vfx state
        // before the loop checks it.
        yield return new WaitForEndOfFrame();
        while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == vfxStateHash)
        {
            yield return null;
        }
        // If the state left vfx, including when FollowVFXTarget forces the empty state, the
        // instance is marked free here.
        animator.enabled = false;
    }

    /// <summary>
    /// Plays a skill-cast effect at the caster and waits for the effect's own animation event to
    /// apply the skill.
    /// </summary>
    public void PlaySkill(string name, ICombatEntity source, Skill skill, bool flipped = false)
    {
        ObjectPool vfxPool;
        this.skillCastVfxPools.TryGetValue(name, out vfxPool);
        if (vfxPool != null)
        {
            var vfx = vfxPool.Get();
            if (vfx == null)
            {
                return;
            }

            // For a skill, it's more intuitive to use player (rather than target) position.
            flipped = Game.instance.gameData.player.worldmap.facing.Value.x < 0;
            if (flipped)
            {
                Flip(vfx);
            }
            else
            {
                Unflip(vfx);
            }

            vfx.transform.position = source.GetPosition();

            StartCoroutine(ShowVFX(vfx));

            {
                // A matching entry always exists, because this pool was built from a
                // skillCastVfxInfo entry with this prefab name.
                var vfxInfo = skillCastVfxInfo.Find(info => info.prefab.name == name);
                if (vfxInfo.followCaster)
                {
                    StartCoroutine(FollowVFXTarget(vfx, source));
                }

                // Trap skills start the trap now and apply when the trap reports activation; every
                // other skill applies on its cast-hit event.
                if (skill.data.skillId == cattrapSkillId || skill.data.skillId == cattrapEnemySkillId)
                {
                    var trap = vfx.GetComponent<TrapSkill>();
                    trap.StartTrap();

                    // Filtering on sender ties the event to this instance, and Take(1) ends the
                    // subscription after the first match.
                    Game.gameStream.EventsOfType<CombatAnimationEvent>()
                        .Where((cae) => cae.type == CombatAnimationEvent.EventType.TRAP_SKILL_ACTIVATED)
                        .Where((cae) => cae.sender == vfx)
                        .Take(1)
                        .Subscribe((cae) =>
                        {
                            var trapSkill = cae.sender.GetComponent<TrapSkill>();
                            trapSkill.Activate(source, skill);
                        });
                }
                else
                {
                    // Wait and do something.
                    Game.gameStream.EventsOfType<CombatAnimationEvent>()
                        .Where((cae) => cae.type == CombatAnimationEvent.EventType.SKILL_CAST_HIT)
                        .Where((cae) => cae.sender == vfx)
                        .Take(1)
                        .Subscribe((cae) =>
                        {
                            var skillEffect = cae.sender.GetComponent<SkillEffect>();
                            skillEffect.Activate(source, skill);
                        });
                }
            }
        }
    }

    /// <summary>
    /// Keeps a skill-cast effect on its caster each frame while its animator stays in the vfx
    /// state.
    /// </summary>
    public IEnumerator FollowVFXTarget(GameObject vfx, ICombatEntity source)
    {
        // ShowVFX, started just before this in PlaySkill, waits to the end of the frame in the
        // same way before it checks the state.
        yield return new WaitForEndOfFrame();
        Animator animator;
        SpriteRenderer[] srs;
        this.cachedAnimators.TryGetValue(vfx, out animator);
        this.cachedRenderers.TryGetValue(vfx, out srs);
        var enemy = source as Enemy;
        if (enemy != null)
        {
            // For enemies, following also stops once the enemy is inactive or its health reaches
            // zero.
            Observable.EveryUpdate()
                .TakeWhile((e) => enemy.isActive)
                .TakeWhile((e) => enemy.data.combat.currentHealth.Value > 0)
                .TakeWhile((e) => animator.GetCurrentAnimatorStateInfo(0).shortNameHash == vfxStateHash)
                .Subscribe((e) =>
                {
                    vfx.transform.position = source.GetPosition();
                    for (int i = 0; i < srs.Length; i++)
                    {
                        var sr = srs[i];
                        // Renderers with a negative order keep it; the rest sort one above the
                        // effect's current y.
                        sr.sortingOrder = sr.sortingOrder >= 0 ? Formula.GetSortingOrder(vfx.transform.position.y) + 1 : sr.sortingOrder;
                    }
                }
                , () => {
                    vfx.transform.localPosition = v3zero;
                    animator.Play(emptyStateHash, -1, 0);
                });
        }
        else
        {
            // Non-enemy casters stop following only when the animation leaves the vfx state, with
            // no reset step.
            Observable.EveryUpdate()
                .TakeWhile((_) => animator.GetCurrentAnimatorStateInfo(0).shortNameHash == vfxStateHash)
                .Subscribe((e) =>
                {
                    vfx.transform.position = source.GetPosition();
                    for (int i = 0; i < srs.Length; i++)
                    {
                        var sr = srs[i];
                        sr.sortingOrder = sr.sortingOrder >= 0 ? Formula.GetSortingOrder(vfx.transform.position.y) + 1 : sr.sortingOrder;
                    }
                });
        }
    }

    /// <summary>
    /// Returns the tell component of a pooled instance, or null for an unknown id or when the pool
    /// gives no instance.
    /// </summary>
    public EnemyTell PlayTell(string id, Vector3 position)
    {
        ObjectPool vfxPool;
        this.enemyTellPools.TryGetValue(id, out vfxPool);
        if (vfxPool != null)
        {
            var vfx = vfxPool.Get();
            if (vfx == null)
            {
                return null;
            }

            vfx.transform.position = position;
            vfx.SetActive(true);  // must run before EnemyField.GetResource, since DOTweener.useSafeMode=true by default; it takes a while for useSafeMode to detect animation is running.
            EnemyTell tell = vfx.GetComponent<EnemyTell>();
            return tell;
        }

        return null;
    }

    /// <summary>
    /// Frees a tell by deactivating it, which is the condition its pool checks, and resets progress
    /// and scale for reuse.
    /// </summary>
    public void ReturnTell(EnemyTell tell)
    {
        tell.gameObject.SetActive(false);
        tell.progress.Value = 0f;
        tell.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Hands the collectible back to the pool for its type; the pool's Return callback resets it
    /// and moves it home.
    /// </summary>
    public void ReturnCollectible(Collectible collectible)
    {
        ObjectPool vfxPool;
        if (this.collectiblePools.TryGetValue(collectible.type, out vfxPool))
        {
            vfxPool.Return(collectible.gameObject);
        }
        else
        {
            Debug.LogError("pool not found");
        }
    }

    /// <summary>
    /// The index must lie within vfxPrefabs, otherwise the list indexer throws.
    /// </summary>
    public void Play(int index, Vector3 position, bool flipped = false)
    {
        Play(this.vfxPrefabs[index].name, position, flipped);
    }

    public void Flip(GameObject vfx)
    {
        var scale = vfx.transform.localScale;
        // Forces x scale negative and leaves an already negative value alone, so repeated calls
        // are harmless: 1 becomes -1, and -1 stays -1.
        scale.x = scale.x > 0 ? scale.x * -1 : scale.x;
        vfx.transform.localScale = scale;
    }

    public void Unflip(GameObject vfx)
    {
        var scale = vfx.transform.localScale;
        // The reverse of Flip: forces x scale positive.
        scale.x = scale.x < 0 ? scale.x * -1 : scale.x;
        vfx.transform.localScale = scale;
    }

    /// <summary>
    /// Returns the spawn count of the first tier whose cap exceeds number, or the last tier's count
    /// when none does, and 0 when there are no tiers.
    /// </summary>
    public int GetCollectibleSpawnCount(int number)
    {
        var spawnCount = 0;
        for (var i = 0; i < this.collectibleTierCaps.Count; i++)
        {
            spawnCount = this.collectibleTierSpawnCounts[i];
            // With caps [10, 50] and counts [1, 3], number 5 stops at tier 0 and gives 1, 20 gives
            // 3, and 80 passes both tiers and keeps 3.
            if (number < this.collectibleTierCaps[i])
            {
                break;
            }
        }
        return spawnCount;
    }

    /// <summary>
    /// Maps each known type to a fixed name; any other type logs an error and returns string.Empty.
    /// </summary>
    public string TypeToString(Collectible.Type type)
    {
        if (type == Collectible.Type.EXP)
        {
            return "ExpOrbCollectible";
        }
        else if (type == Collectible.Type.GOLD)
        {
            return "GoldCoinCollectible";
        }
        else if (type == Collectible.Type.INVISIBLE_GOLD)
        {
            return "InvisibleGoldCoinCollectible";
        }
        else
        {
            Debug.LogError("VFXSystem::TypeToString - type not found");
        }
        return string.Empty;
    }

    /// <summary>
    /// Places a trail at the entity, sorts it from its y position with no offset, and plays it
    /// once; an unknown id does nothing.
    /// </summary>
    public void PlayTrail(VFXTrail id, ICombatEntity entity)
    {
        ObjectPool trailPool;
        if (this.trailPools.TryGetValue(id, out trailPool))
        {
            var trail = trailPool.Get();

            var pos = entity.GetPosition();
            trail.transform.position = pos;

            SpriteRenderer[] srs;
            if (cachedRenderers.TryGetValue(trail, out srs))
            {
                for (int i = 0; i < srs.Length; i++)
                {
                    srs[i].sortingOrder = Formula.GetSortingOrder(pos.y);
                }
            }

            StartCoroutine(ShowVFX(trail));
        }
    }
}
