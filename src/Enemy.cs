/*
 * Drives one pooled world-map enemy through movement, attacks, hits, death and recycling. Init
 * builds a fresh reactive EnemyData and subscribes sorting order, sprite flipping and animator
 * parameters to it, and SetData fills in level-scaled stats. Outside code calls UpdateEnemy and
 * FixedUpdateEnemy each frame: the first mirrors the transform into the data and runs the pushback
 * cooldown, and the second steps the rigidbody toward the move target. Animation callbacks run the
 * attack tell and publish the ATTACK event, while Start's game-stream subscriptions handle death
 * fades and knockback. Start reads data.worldmap, so Init must have run before it.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UniRx;

public class Enemy : MonoBehaviour, ICombatAnimationHandler, ICombatEntity, IWorldGridCellElement
{
	/// <summary>
	/// Cleared by Pushback and set again by UpdateEnemy once the cooldown runs out. This spaces out
	/// pushbacks, but Shake still plays on every hit.
	/// </summary>
	private bool canBePushedBack = true;

	private const string ENEMY_TELL_NAME = "tell_circle";

	/// <summary>
	/// Tell circle shown while an attack winds up. Every release path checks it for null, returns
	/// it to VFXSystem, then nulls the field, so it is handed back at most once.
	/// </summary>
	private EnemyTell tell;
	
	public bool isCellActive = false;
	public GameObject enemyContainer;
	public EnemyData data;
	[HideInInspector] public StaticEnemyData staticData;

	[SerializeField] private Animator animator;
	/// <summary>
	/// Animator parameter hashes, computed once in Awake. isFacingBackHash drives the "Direction"
	/// float.
	/// </summary>
	private int idleHash;
	private int isRunningHash;
	private int isFacingBackHash;
	private int attackHash;
	private int dieHash;
	private int stopAttackHash;
	private int attackSpeedMultiplierHash;
	private int moveSpeedMultiplierHash;

	/// <summary>
	/// Sprite renderers under enemyContainer, including inactive ones. These are the ones that get
	/// y-based sorting and the show, hide and death fades.
	/// </summary>
	private SpriteRenderer[] renderers;
	
	[SerializeField] private SpriteRenderer[] bodySprites;

	/// <summary>
	/// Every SpriteRenderer in this object's hierarchy, not just the body container. Cleanup kills
	/// their tweens and resets their color.
	/// </summary>
	private SpriteRenderer[] allSprites;

	private bool isPushedBack = false;
	/// <summary>
	/// Cooldown counter that UpdateEnemy lowers while pushback is blocked. When it reaches zero or
	/// below, it is refilled with pushbackValues.interval and pushback is allowed again.
	/// </summary>
	private float pushbackTimeElapsed;
	private GameValues.EnemyOnHitPushback pushbackValues;
	private Vector2 pushback;
	public Rigidbody2D rb;

	/// <summary>
	/// Holds FadeTo completion timers. Cleanup clears it, which disposes them so a pending
	/// onComplete cannot fire after the enemy is recycled.
	/// </summary>
	private CompositeDisposable sub = new CompositeDisposable();
	
	/// <summary>
	/// Set by MoveTowards. FixedUpdateEnemy steps toward it, and UpdateEnemy compares against it to
	/// stop moving on arrival.
	/// </summary>
	private Vector3 moveTarget;

	public BodyTint bodyTint { get; private set; }
	public bool isAttacking { get; private set; }
	public bool isQuestObjective { get; private set; }
	
	public Collider2D attackRange { get; private set; }
	public Collider2D hitBox { get; private set; }
	public Collider2D sensor { get; private set; }

	[SerializeField] private GameObject questMarkerObj;
	private SpriteRenderer questArrowSprite;

	[SerializeField] private GameObject targetingCircle;
	private SpriteRenderer targetingCircleSprite;
	private Transform targetingCircleTransform;
	private bool isTargeted;

	[SerializeField] private GameObject attackRangeObj;
	[SerializeField] private GameObject hitBoxObj;
	[SerializeField] private GameObject sensorObj;
	private Collider clickBox;
	public Attack attack;

	public EnemySpawner spawner;

	private Vector3 cachedMarkerSpriteScale;
	private Vector3 desiredMarkerSpriteScale;
	private Vector3 cachedArrowSpriteScale;

	private Transform cachedTransform;

	/// <summary>
	/// Cleanup sets this to false; nothing else in this class writes it.
	/// </summary>
	public bool isActive;
	
	/// <summary>
	/// Starts the wind-up. It spawns a tell at the enemy, scaled from the attack range radius, and
	/// freezes all rigidbody axes so neither movement nor physics shifts the enemy mid-attack. The
	/// as-cast needs attackRange to be a CircleCollider2D; any other collider gives null, and the
	/// radius read throws.
	/// </summary>
	public void OnAttackAnimationStart()
	{
		isAttacking = true;

		tell = VFXSystem.current.PlayTell(ENEMY_TELL_NAME, transform.position);
		tell.transform.localScale *= Formula.GetTellCircleScaleFactor((attackRange as CircleCollider2D).radius);
		rb.constraints = RigidbodyConstraints2D.FreezeAll;
	}

	/// <summary>
	/// Passes the animation's progress into the tell. Once the hit frame has returned the tell,
	/// this does nothing.
	/// </summary>
	public void OnAttackAnimationUpdate( float progress )
	{
		if (tell != null)
		{
			tell.progress.Value = progress;
		}
	}
	
	/// <summary>
	/// At the hit frame, publishes an ATTACK combat event carrying this enemy's Attack, then
	/// returns the tell early, so later update and end calls find it null.
	/// </summary>
	public void OnAttackAnimationHit()
	{
		Game.gameStream.Publish(new CombatEvent { type = CombatEvent.EventType.ATTACK, source = this, attack = attack });
		
		if (tell != null)
		{
			VFXSystem.current.ReturnTell(tell);
			tell = null;
		}
	}
	
	/// <summary>
	/// Releases the tell if the hit frame never did. It then clears isAttacking and drops back to
	/// FreezeRotation, so MoveTowards, Pushback and physics movement work again.
	/// </summary>
	public void OnAttackAnimationEnd()
	{
		if (tell != null)
		{
			VFXSystem.current.ReturnTell(tell);
			tell = null;
		}
		
		isAttacking = false;
		rb.constraints = RigidbodyConstraints2D.FreezeRotation;
	}

	public void OnHitAnimationStart()
	{

	}
	
	public void OnHitAnimationEnd()
	{
	}
	
	public void OnDeathAnimationStart()
	{
		
	}
	
	/// <summary>
	/// Only Cat enemies fade here, after their death animation. Every other type gets its fade and
	/// DIED event from the END handler in Start. DIED is published once the fade time has passed.
	/// </summary>
	public void OnDeathAnimationEnd()
	{
		if (StringUtils.StartsWith( staticData.enemyPrefab.name, EnemyType.Cat ))
		{
			float fadeTime = Game.instance.staticGameData.values.visuals.monsterDyingFadeDuration;
			
			for (int i = 0; i < renderers.Length; i++)
			{
				renderers[ i ].DOFade( 0, fadeTime ).SetEase( Ease.OutExpo );
			}
			Game.instance.audioManager.PlayEffect( SoundEffect.EnemyDeath );
			VFXSystem.current.Play( VisualEffect.Dying, data.worldmap.position.Value );
			
			Observable.Timer(TimeSpan.FromSeconds(fadeTime)).Subscribe(_ =>
			{
				Game.gameStream.Publish(new EnemyEvent { type = EnemyEvent.EventType.DIED, enemy = this });
			});
		}
	}

	public void OnWakeAnimationStart()
	{
		
	}
	
	public void OnWakeAnimationEnd()
	{
		
	}
	
	public void OnDashAnimationStart()
	{
		
	}
	
	public void OnDashAnimationEnd()
	{
		
	}

	public void OnTakeOffAnimationEnter()
	{
		
	}

	public void OnTakeOffAnimationExit()
	{
		
	}

	public void OnLandAnimationEnter()
	{
		
	}

	public void OnLandAnimationUpdate( float t )
	{
		
	}

	public void OnLandAnimationExit()
	{
		
	}
	
	/// <summary>
	/// Needs Game.instance and its static data to exist already. Renderers are put on the
	/// world-assets layer with order 0; the position subscription in Init later replaces that
	/// order. NeverSleep and AlwaysAnimate keep physics and animation events running even off
	/// screen.
	/// </summary>
	void Awake()
	{
		cachedTransform = transform;
		
		idleHash = Animator.StringToHash( "Idle" );
		isFacingBackHash = Animator.StringToHash( "Direction" );
		isRunningHash = Animator.StringToHash( "IsRunning" );
		attackHash = Animator.StringToHash( "Attack" );
		dieHash = Animator.StringToHash( "Die" );
		stopAttackHash = Animator.StringToHash( "StopAttack" );
		attackSpeedMultiplierHash = Animator.StringToHash( "AttackSpeedMultiplier" );
		moveSpeedMultiplierHash = Animator.StringToHash( "MoveSpeedMultiplier" );
		
		attackRange = attackRangeObj.GetComponent<Collider2D>();
		hitBox = hitBoxObj.GetComponent<Collider2D>();
		sensor = sensorObj.GetComponent<Collider2D>();

		clickBox = GetComponentInChildren<Collider>();

		pushbackValues = Game.instance.staticGameData.values.visuals.enemyOnHitPushback;

		renderers = enemyContainer.GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[ i ].sortingLayerName = SortingLayerNames.WorldAssets;
			renderers[ i ].sortingOrder = 0;
		}

		targetingCircleSprite = targetingCircle.GetComponent<SpriteRenderer>();
		targetingCircleSprite.sprite = SpriteLoader.Get("Sprites/foreground", "UI_redtarget");
		targetingCircleTransform = targetingCircle.transform;
		cachedMarkerSpriteScale = targetingCircleTransform.localScale;
		// Peak size of the targeting pop, used by SetTargeted. For example, a cached scale of 1
		// with moveMarkerScaleTo 1.3 pops to 1.3.
		desiredMarkerSpriteScale = cachedMarkerSpriteScale * Game.instance.staticGameData.values.visuals.moveMarkerScaleTo;
		// The targeting circle starts transparent and inactive. SetTargeted reveals it.
		targetingCircleSprite.SetAlpha( 0f );
		targetingCircle.SetActive( false );

		questArrowSprite = questMarkerObj.GetComponent<SpriteRenderer>();
		cachedArrowSpriteScale = questArrowSprite.transform.localScale;
		
		rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
		animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

		bodyTint = new BodyTint( ref bodySprites );
		allSprites = this.gameObject.GetComponentsInChildren<SpriteRenderer>(true);
		Formula.UpdateRendererMaterial(ref allSprites);
	}
	
	void Start()
	{
		rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
		
		var stream = Game.gameStream;
		var combatEvents = stream.EventsOfType<CombatEvent>();

		// Runs on every IsPaused change, whatever the new value. It only acts when the enemy is
		// mid-attack and the system menu is closed. It then cancels the attack: resets the
		// triggers, restarts idle, returns the tell, zeroes the attack timer and unfreezes the
		// body.
		Game.instance.gameData.system.IsPaused.Subscribe(v =>
		                                                 {
			                                                 if (Game.instance.gameData.system.IsSystemMenuOpened
			                                                     || !isAttacking)
				                                                 return;
			                                                 
			                                                 // Reset this enemy
			                                                 animator.ResetTrigger(dieHash);
			                                                 animator.ResetTrigger(attackHash);
			                                                 animator.ResetTrigger(stopAttackHash);
			                                                 animator.Play(idleHash, -1, 0);
			                                                 if (tell != null)
			                                                 {
				                                                 VFXSystem.current.ReturnTell( tell );
				                                                 tell = null;
			                                                 }

			                                                 data.ai.attackTimeElapsed = 0;
			                                                 isAttacking = false;
			                                                 rb.constraints = RigidbodyConstraints2D.FreezeRotation;
		                                                 });

		// Fade durations are read once here and captured by the END handler below.
		float monsterDyingFadeDuration = Game.instance.staticGameData.values.visuals.monsterDyingFadeDuration;
		float bossDyingFadeDuration = Game.instance.staticGameData.values.visuals.bossDyingFadeDuration;
		float nonBossDragonDyingFadeDuration = Game.instance.staticGameData.values.visuals.nonBossDyingFadeDuration;

		// Fires for every combat END, but only acts when this enemy is the loser. DIE is published
		// at once and the hitbox is disabled so the enemy takes no further hits. Non-Cat enemies
		// then publish DIED after their fade time.
		combatEvents.Where(e => e.type == CombatEvent.EventType.END)
			.Subscribe(e =>
		{
			if (e.loser is Enemy enemy && enemy == this)
			{
				stream.Publish(new EnemyEvent { type = EnemyEvent.EventType.DIE, enemy = this });
				
				enemy.hitBox.enabled = false;
				
				animator.SetTrigger( dieHash );

				if (tell != null)
				{
					VFXSystem.current.ReturnTell( tell );
					tell = null;
				}

				if (!StringUtils.StartsWith( enemy.staticData.enemyPrefab.name, EnemyType.Cat ))
				{
					bool isDragon = StringUtils.StartsWith( enemy.staticData.enemyPrefab.name, EnemyType.Dragon );
					bool isNonBossDragon = StringUtils.StartsWith( enemy.staticData.enemyId, EnemyType.NonBossDragonId );
					float fadeTime = monsterDyingFadeDuration;

					// A dragon is detected by prefab name, a non-boss dragon by enemy id.
					// Non-dragon, non-Cat enemies get no fade tween here, only the delayed DIED
					// after monsterDyingFadeDuration.
					if (isDragon)
					{
						if (isNonBossDragon)
						{
							fadeTime = nonBossDragonDyingFadeDuration;
							// A non-boss dragon starts fading halfway through and fades over the
							// second half. For example, a 2 s duration fades from 1 s to 2 s.
							Observable.Timer(TimeSpan.FromSeconds(fadeTime * 0.5f)).SubscribeWithState(renderers, (f, srs) =>
							{
								for (int i = 0; i < srs.Length; i++)
								{
									srs[ i ].DOKill( false );
									srs[ i ].DOFade( 0, fadeTime * 0.5f ).SetEase( Ease.OutExpo );
								}
							});
						}
						else
						{
							fadeTime = bossDyingFadeDuration;
							// A boss dragon holds for 85% of the time and then fades over the last
							// 15%. For example, 2 s holds 1.7 s and fades for 0.3 s. DOKill first
							// stops any fade already running on those renderers.
							Observable.Timer(TimeSpan.FromSeconds(fadeTime * 0.85f)).SubscribeWithState(renderers, (f, srs) =>
							{
								for (int i = 0; i < srs.Length; i++)
								{
									srs[ i ].DOKill( false );
									srs[ i ].DOFade( 0, fadeTime * 0.15f ).SetEase( Ease.OutExpo );
								}
							});
						}
					}

					Observable.Timer(TimeSpan.FromSeconds(fadeTime)).Subscribe(_ =>
					{
						Game.gameStream.Publish(new EnemyEvent { type = EnemyEvent.EventType.DIED, enemy = this });
					});
				}
			}
		}).AddTo(this);
		
		isAttacking = false;
		
		// Knockback points from the attacker to this enemy, normalized. A source at (0,0) and this
		// enemy at (3,4) gives (0.6,0.8). If both positions are the same, the direction is zero,
		// so there is no pushback, only a shake.
		combatEvents.Where(e => e.type == CombatEvent.EventType.ATTACK_RESOLVED)
			.Subscribe(e =>
			           {
				           if (e.target is Enemy enemy && enemy == this)
				           {
					           Knockback( (data.worldmap.position.Value - e.source.GetPosition()).normalized );
				           }
			           }).AddTo(this);

		data.worldmap.isMoving.Subscribe(v => animator.SetBool(isRunningHash, v));
	}

	/// <summary>
	/// Replaces data with a new object whose level stats are zero and whose resistances, speeds and
	/// move data come from staticData. SetData must follow to set the real hp, defence, attack and
	/// magic. castTimers is sized to the skill count, and SetData later loops over that same count.
	/// </summary>
	public void Init( StaticEnemyData staticData )
	{
		this.staticData = staticData;
		data = new EnemyData
		{
			bio = new EnemyBioData { level = 0 },
			combat = new CombatData
			{
				hp = new IntStat(0),
				defence = new IntStat(0),
				attack = new IntStat(0),
				magic = new IntStat(0),
				physicalResistance = new IntStat(staticData.basePhysicalResistance),
				magicalResistance = new IntStat(staticData.baseMagicalResistance),
				baseAttackSpeed = new FloatReactiveProperty(staticData.baseAttackSpeed),
				increasedAttackSpeed = new IntStat( staticData.increasedAttackSpeed, -100, 600),
				baseAttackTime = new FloatReactiveProperty(staticData.baseAttackTime),
				currentHealth = new IntReactiveProperty(0),
				currentDefence = new IntReactiveProperty(0),
				physicalBuff = new IntStat(0, -1000, 1000),
				magicalBuff = new IntStat(0, -1000, 1000)
			},
			worldmap = new EnemyWorldMapData
			{
				lastPosition = new Vector3ReactiveProperty(Vector3.zero),
				position = new Vector3ReactiveProperty(Vector3.zero),
				facing = new Vector3ReactiveProperty(Vector3.zero),
				moveSpeed = new FloatStat(staticData.moveSpeed),
				isMoving = new BoolReactiveProperty(false)
			},
			ai = new EnemyAIData
			{
				currentBehaviour = staticData.behaviourLowLOD,
				attackTimeElapsed = 0,
				wanderTime = 0,
				wanderTimeMin = 2,
				wanderTimeMax = 5,
				wanderTimeElapsed = 0,
				castTimers = new float[staticData.skills.Length]
			}
		};

		// Each position change re-sorts every renderer by y, so lower enemies draw in front. The
		// grid entry is only updated once the element has a cell.
		data.worldmap.position.Subscribe(v =>
		                                 {
			                                 for (int i = 0; i < renderers.Length; i++)
			                                 {
				                                 renderers[i].sortingOrder = Formula.GetSortingOrder(v.y);
			                                 }

			                                 if (cell != null)
			                                 {
				                                 Game.instance.gameData.world.grid.UpdateElementPosition( this );
			                                 }
		                                 });
		
		// Facing up (y > 0) sets Direction to 1. The horizontal flip makes scale.x positive for x
		// >= 0 and negative otherwise, and facing back then inverts it. For example, facing (-1,1)
		// ends with a positive scale.x, and facing (0,0) counts as right and front.
		data.worldmap.facing.Subscribe( facing =>
		{
			bool facingBack = facing.y > 0;
			animator.SetFloat(isFacingBackHash, facingBack ? 1 : 0);
			
			bool facingRight = facing.x >= 0;
			Vector3 scale = enemyContainer.transform.localScale;
			
			if (facingRight)
			{
				if (scale.x < 0)
					scale.x *= -1;
			}
			else
			{
				if (scale.x > 0)
					scale.x *= -1;
			}

			if (facingBack)
			{
				scale.x *= -1;
			}
			
			enemyContainer.transform.localScale = scale;
		} );

		// The animator speed multipliers follow their stats, so buffs and debuffs change animation
		// speed straight away.
		data.combat.increasedAttackSpeed.Subscribe(_ => animator.SetFloat(attackSpeedMultiplierHash, Formula.GetAttackSpeedMultiplier(data.combat)));
		data.worldmap.moveSpeed.Subscribe(_ => animator.SetFloat(moveSpeedMultiplierHash, Formula.GetMoveSpeedMultiplier(data.worldmap.moveSpeed)));

		Game.instance.gameData.system.IsAnimationPaused.Subscribe(v =>
		                                                          {
                                                                      this.animator.speed = v ? 0 : 1;
		                                                          });
	}

	public WorldGridCell cell { get; set; }

	/// <summary>
	/// Entering an active cell switches on the colliders and the high-LOD behaviour.
	/// </summary>
	public void OnGridCellBecameActive()
	{
		isCellActive = true;
		SetAIActive( true );
	}

	/// <summary>
	/// Leaving an active cell drops AI to low LOD. The enemy is only despawned if its spawner's
	/// cell is also inactive.
	/// </summary>
	public void OnGridCellBecameInactive()
	{
		isCellActive = false;

		SetAIActive( false );
		
		//only despawn if Spawner cannot see this enemy.
		if (spawner.isCellActive == false)
			Despawn();
	}

	public void OnGridCellReset()
	{

	}

	/// <summary>
	/// Recomputes the base stats for a level, rounding to integers. The StrongerEnemies modifier
	/// scales hp, attack and magic but not defence. Current health and defence are refilled from
	/// the stats' Value, and the AI timers, sensing and behaviour tier are reset.
	/// </summary>
	public void SetData( int level )
	{
		data.bio.level = level;

		float hpFactor, attackFactor, magicFactor;
		hpFactor = attackFactor = magicFactor = 1;
		if (Game.instance.mewManager.IsModifierActive( MewGameModifiers.StrongerEnemies ))
		{
			hpFactor = Game.instance.staticGameData.values.mewGameConfig.enemyHpMultiplier;
			attackFactor = Game.instance.staticGameData.values.mewGameConfig.enemyAttackMultiplier;
			magicFactor = Game.instance.staticGameData.values.mewGameConfig.enemyMagicMultiplier;
		}
		
		data.combat.hp.baseValue = Mathf.RoundToInt(Formula.GetStatValue( staticData.baseHealth, staticData.healthMultiplierPerLevel, level ) * hpFactor);
		data.combat.defence.baseValue = Mathf.RoundToInt(Formula.GetStatValue( staticData.baseDefence, staticData.defenceMultiplierPerLevel, level ));
		data.combat.attack.baseValue = Mathf.RoundToInt(Formula.GetStatValue( staticData.baseAttack, staticData.attackMultiplierPerLevel, level ) * attackFactor);
		data.combat.magic.baseValue = Mathf.RoundToInt(Formula.GetStatValue( staticData.baseMagic, staticData.magicMultiplierPerLevel, level ) * magicFactor);
		
		data.combat.currentHealth.Value = data.combat.hp.Value;
		data.combat.currentDefence.Value = data.combat.defence.Value;
		
		data.ai.attackTimeElapsed = 0;
		for( int i = 0; i < staticData.skills.Length; ++i)
			data.ai.castTimers[ i ] = 0;
		
		data.ai.hasSensedPlayer = false;
		data.ai.currentBehaviour = staticData.behaviourLowLOD;
	}

	/// <summary>
	/// Skipped while attacking. The target is worked out once as position plus direction times
	/// force; for example, (0.6,0.8) with force 2 gives an offset of (1.2,1.6). The tween runs on
	/// fixed update, and its setter skips MovePosition if an attack starts mid-tween. While
	/// isPushedBack is set, FixedUpdateEnemy stops normal movement.
	/// </summary>
	private void Pushback(Vector3 direction)
	{
		if (isAttacking)
			return;
		
		canBePushedBack = false;
		isPushedBack = true;
		
		pushback = direction * pushbackValues.force;
		
		DOTween.To(() => rb.position, 
				v => 
				{
					if (!isAttacking)
						rb.MovePosition(v); 
				}, 
				rb.position + pushback,
				pushbackValues.duration)
			.SetEase(Ease.OutExpo)
			.SetUpdate(UpdateType.Fixed)
			.SetTarget(rb)
			.OnComplete(() => isPushedBack = false);
	}

	/// <summary>
	/// Always shakes. Pushback only happens when the cooldown allows it.
	/// </summary>
	public void Knockback(Vector3 direction)
	{
		if (canBePushedBack)
			Pushback(direction);
		
		Shake();
	}

	public Stats GetStats()
	{
		return new Stats
		{
			health = data.combat.hp,
			defence = data.combat.defence,
			attack = data.combat.attack,
			magic = data.combat.magic,
			moveSpeed = data.worldmap.moveSpeed,
			increasedAttackSpeed = data.combat.increasedAttackSpeed,
			physicalResistance = data.combat.physicalResistance,
			magicResistance = data.combat.magicalResistance,
			physicalBuff = data.combat.physicalBuff,
			magicalBuff = data.combat.magicalBuff
		};
	}

	/// <summary>
	/// Resets the container's local position and kills the earlier shake first, so repeated hits
	/// don't leave the sprite drifted off centre.
	/// </summary>
	private void Shake()
	{
		var shakeValues = Game.instance.staticGameData.values.visuals.enemyOnHitShake;
		
		enemyContainer.transform.localPosition = Vector3.zero;
		enemyContainer.transform.DOKill();
		enemyContainer.transform.DOShakePosition(shakeValues.duration, shakeValues.strength, shakeValues.vibrato);
	}

	/// <summary>
	/// Moves at most moveSpeed * dt toward moveTarget; for example, speed 3 at dt 0.02 moves 0.06
	/// units. The cast to Vector2 drops z. Normal movement is suspended while a pushback tween owns
	/// the body.
	/// </summary>
	public void FixedUpdateEnemy(float dt)
	{
		if (isPushedBack)
			return;
		
		if (data.worldmap.isMoving.Value)
		{
			rb.MovePosition((Vector2)Vector3.MoveTowards( rb.position, moveTarget, data.worldmap.moveSpeed.Value * dt ));
		}
	}

	/// <summary>
	/// Copies the transform into data.worldmap.position each frame, which drives the sorting and
	/// grid subscriptions from Init. Movement stops when that position equals moveTarget under
	/// Unity's approximate Vector3 equality.
	/// </summary>
	public void UpdateEnemy(float dt)
	{
		if (!canBePushedBack)
		{
			pushbackTimeElapsed -= dt;
			if (pushbackTimeElapsed <= 0)
			{
				pushbackTimeElapsed = pushbackValues.interval;
				canBePushedBack = true;
			}
		}
		
		data.worldmap.position.Value = cachedTransform.position;
		
		if (data.worldmap.isMoving.Value && data.worldmap.position.Value == moveTarget)
		{
			data.worldmap.isMoving.Value = false;
		}
	}

	/// <summary>
	/// Ignored while attacking. Facing is updated before isMoving is raised.
	/// </summary>
	public void MoveTowards( Vector3 moveTarget )
	{
		if (isAttacking)
			return;
		
		this.moveTarget = moveTarget;
		
		LookAt(moveTarget);
		
		data.worldmap.isMoving.Value = true;
	}

	/// <summary>
	/// Facing is the raw offset, not normalized; the facing subscriber only reads the signs of x
	/// and y.
	/// </summary>
	public void LookAt( Vector3 lookAt )
	{
		var d = lookAt - data.worldmap.position.Value;
		data.worldmap.facing.Value = d;
	}

	/// <summary>
	/// Only starts an attack, firing the trigger when one is not already running. Passing false
	/// does nothing.
	/// </summary>
	public void SetAttack( bool attacking )
	{
		if (attacking && !isAttacking) animator.SetTrigger( attackHash );
	}

	public void Win()
	{
	}

	public void Lose()
	{
	}

	public CombatData GetCombatData()
	{
		return data.combat;
	}
	
	public Collider2D GetHitbox()
	{
		return hitBox;
	}

	public Attack GetAttack()
	{
		return attack;
	}

	public SpriteRenderer[] GetBodySprites()
	{
		return bodySprites;
	}

	public Vector3 GetPosition()
	{
		return data.worldmap.position.Value;
	}
	
	/// <summary>
	/// The arrow scale is reset and old tweens killed before the endless yoyo pulse starts.
	/// Otherwise repeated calls would stack the additive DOBlendableScaleBy.
	/// </summary>
	public void SetIsQuestObjective(bool isQuestObjective)
	{
		this.isQuestObjective = isQuestObjective;
		
		questMarkerObj.SetActive( isQuestObjective );
		if (isQuestObjective)
		{
			questArrowSprite.transform.DOKill();
			questArrowSprite.transform.localScale = cachedArrowSpriteScale;
			questArrowSprite.transform.DOBlendableScaleBy(new Vector3(.1f,
				.1f,
				.1f), .25f).SetLoops(-1, LoopType.Yoyo);
		}	
		else
		{
			questArrowSprite.transform.DOKill();
		}
	}

	/// <summary>
	/// Toggles the attack, hit and sensor colliders together and switches between the static
	/// high-LOD and low-LOD behaviours.
	/// </summary>
	public void SetAIActive(bool active)
	{
		attackRange.enabled = active;
		hitBox.enabled = active;
		sensor.enabled = active;

		if (!active)
			data.ai.currentBehaviour = staticData.behaviourLowLOD;
		else
			data.ai.currentBehaviour = staticData.behaviourHighLOD;
	}

	/// <summary>
	/// Targeting sets an opaque black color, pops the circle up over 0.175 s, settles it over 0.075
	/// s, then pulses it to 1.1x forever. The circle is activated only when the sequence starts.
	/// Untargeting fades it out over 0.3 s and then deactivates it.
	/// </summary>
	public void SetTargeted(bool targeted)
	{
		if (targeted)
		{
			targetingCircleSprite.color = Color.black;
			targetingCircleTransform.DOKill(); 
			targetingCircleSprite.DOKill();
			targetingCircleTransform.localScale = cachedMarkerSpriteScale;

			Sequence appear = DOTween.Sequence();
			appear.Append(targetingCircleTransform.DOScale(desiredMarkerSpriteScale, 0.175f).SetEase(Ease.OutBack)).Append(targetingCircleTransform.DOScale(cachedMarkerSpriteScale, 0.075f).SetEase(Ease.Linear)).OnComplete(() =>
			{
				targetingCircleTransform.localScale = cachedMarkerSpriteScale;
				targetingCircleTransform.DOScale(cachedMarkerSpriteScale * 1.1f, 0.25f).SetLoops(-1, LoopType.Yoyo);
			});
			
			appear.OnStart(() =>
			{
				targetingCircle.SetActive(true);
			});
		}
		else
		{
			targetingCircleTransform.DOKill();
			targetingCircleSprite.DOKill();
			targetingCircleSprite.DOFade(0f, 0.3f).OnComplete(() => targetingCircle.SetActive(false));
		}
		
		isTargeted = targeted;
	}

	/// <summary>
	/// Only publishes DESPAWN. Whatever listens to that event does the actual removal.
	/// </summary>
	public void Despawn()
	{
		Game.gameStream.Publish(new EnemyEvent { type = EnemyEvent.EventType.DESPAWN, enemy = this });
	}

	public void OnActivate()
	{
		animator.enabled = true;
		rb.simulated = true;
	}

	/// <summary>
	/// Turns off animation and physics and snaps the enemy back to its parent's origin. Movement is
	/// cleared so it does not resume on reactivation.
	/// </summary>
	public void OnDeactivate()
	{
		animator.enabled = false;
		rb.simulated = false;
		
		transform.localPosition = Vector3.zero;
		
		data.worldmap.isMoving.Value = false;
	}

	/// <summary>
	/// Puts the instance back to a neutral level-1 idle state so it can be reused. Pending fade
	/// callbacks are cancelled first, and all sprite tweens are killed before their color is set to
	/// Color.black. The enemy is removed from its grid cell before its position is zeroed.
	/// SetData(1) needs Init to have run already.
	/// </summary>
	public void Cleanup()
	{
		sub.Clear();
		SetIsQuestObjective(false);
		
		for (int i = 0; i < allSprites.Length; ++i)
		{
			allSprites[i].DOKill(false);
			allSprites[ i ].color = Color.black;
		}
		
		bodyTint.Reset();

		if (tell != null)
		{
			VFXSystem.current.ReturnTell( tell );
			tell = null;
		}
		
		if (cell != null)
		{
			cell.RemoveElement( this );
		}

		// Chained assignment: the rigidbody is put at the origin, and the data position is then
		// set to zero as well.
		data.worldmap.position.Value = rb.position = Vector3.zero;
		enemyContainer.transform.localPosition = Vector3.zero;
		data.worldmap.isMoving.Value = false;
		
		SetData(1);
		
		// Reset this enemy
		animator.ResetTrigger(dieHash);
		animator.ResetTrigger(attackHash);
		animator.ResetTrigger(stopAttackHash);
		animator.Play(idleHash, -1, 0);
		
		questMarkerObj.SetActive( false );
		
		targetingCircle.SetActive( false );
		isTargeted = false;
		
		SetAIActive( false );
		
		isActive = false;
		isAttacking = false;
		rb.constraints = RigidbodyConstraints2D.FreezeRotation;
	}

	/// <summary>
	/// Fades the body back in over 0.5 s. The markers are restored from the stored flags, which
	/// Hide leaves unchanged.
	/// </summary>
	public void Show()
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].DOFade(1, .5f);
		}

		questMarkerObj.SetActive(isQuestObjective);
		targetingCircle.SetActive(isTargeted);
	}

	public void Hide()
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].DOFade(0, .5f);
		}
		
		questMarkerObj.SetActive(false);
		targetingCircle.SetActive(false);
	}

	/// <summary>
	/// Each renderer's alpha is set to 1 - opacity and then tweened to opacity. So 1 fades in from
	/// 0, 0 fades out from 1, and 0.5 stays at 0.5. onComplete runs from the timer's completion
	/// after duration, and sub holds that timer so Cleanup can cancel it.
	/// </summary>
	public void FadeTo( float opacity, float duration, Action onComplete = null )
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].SetAlpha( opacity );
			var r = renderers[ i ];
			r.DOKill( false );
			var c = r.color;
			c.a = 1 - opacity;
			r.color = c;
			
			r.DOFade(opacity, duration);
		}

		Observable.Timer( TimeSpan.FromSeconds( duration ) ).Subscribe( _ => { }, () =>
		{
			if (onComplete != null)
			{
				onComplete();
			}
		}).AddTo( sub );
	}
}
