using UnityEngine;
using UniRx;

/// <summary>
/// The player's cat on the world map (Game.instance.player). It keeps
/// gameData.player.worldmap.position in step with its body both ways: its movement is written to
/// the data, and a position set in the data from outside (a loaded save) moves the body there.
/// The ends of its sleep, wake and death animations arrive as animator callbacks and are
/// published as PlayerEvents.
/// </summary>
public class PlayerController : MonoBehaviour, ICombatEntity, ICombatAnimationHandler
{
	public Rigidbody2D rb;
	[SerializeField] private Animator animator;
	[SerializeField] private Collider2D hitBox;
	[SerializeField] private float moveSpeed = 3f;

	public bool IsDead { get; private set; }

	private Transform cachedTransform;
	private Vector3 syncedPosition;
	private Vector3 moveTarget;
	private bool isMoving;
	private bool isSleeping;

	private int idleHash;
	private int isRunningHash;
	private int sleepHash;
	private int wakeHash;
	private int dieHash;

	void Awake()
	{
		cachedTransform = transform;
		// Triggers react to the PlayerMover layer only.
		gameObject.layer = LayerMask.NameToLayer("PlayerMover");

		idleHash = Animator.StringToHash("Idle");
		isRunningHash = Animator.StringToHash("IsRunning");
		sleepHash = Animator.StringToHash("Sleep");
		wakeHash = Animator.StringToHash("Wake");
		dieHash = Animator.StringToHash("Die");
	}

	void Start()
	{
		Teleport(Game.instance.gameData.player.worldmap.position.Value, false);

		Game.gameStream.EventsOfType<CombatEvent>()
			.Where(e => e.type == CombatEvent.EventType.END && e.loser == (ICombatEntity)this)
			.Subscribe(_ => Die())
			.AddTo(this);
	}

	void Update()
	{
		var position = Game.instance.gameData.player.worldmap.position;
		if (position.Value != syncedPosition)
		{
			Teleport(position.Value, true);
		}
		else
		{
			position.Value = cachedTransform.position;
			syncedPosition = position.Value;
		}
	}

	void FixedUpdate()
	{
		if (!isMoving)
			return;

		Vector3 next = Vector3.MoveTowards(rb.position, moveTarget, moveSpeed * Time.deltaTime);
		rb.MovePosition(next);
		if (next == moveTarget)
			StopMove();
	}

	/// <summary>
	/// Walks towards target until reached or stopped. Ignored while dead or asleep.
	/// </summary>
	public void MoveTo(Vector3 target)
	{
		if (IsDead || isSleeping)
			return;

		// The body moves in the 2D plane.
		target.z = 0;
		moveTarget = target;
		isMoving = true;
		animator.SetBool(isRunningHash, true);
		Game.instance.gameData.player.worldmap.facing.Value = target - cachedTransform.position;
	}

	public void StopMove()
	{
		isMoving = false;
		animator.SetBool(isRunningHash, false);
	}

	/// <summary>
	/// Lies down for a catnap; OnSleepAnimationEnd publishes SLEEP_ANIM_END.
	/// </summary>
	public void Sleep()
	{
		StopMove();
		isSleeping = true;
		animator.SetTrigger(sleepHash);
	}

	/// <summary>
	/// Gets up; OnWakeAnimationEnd publishes WAKE_ANIM_END.
	/// </summary>
	public void Wake()
	{
		animator.SetTrigger(wakeHash);
	}

	/// <summary>
	/// Brings the dead cat back at the last checkpoint with full health, then wakes it.
	/// </summary>
	public void Respawn()
	{
		IsDead = false;
		var combat = Game.instance.gameData.player.combat;
		combat.currentHealth.Value = combat.hp.Value;
		Teleport(Game.instance.gameData.player.worldmap.lastCheckpoint.Value, true);
		// It gets up from lying down, so it cannot walk until the wake animation ends.
		isSleeping = true;
		Wake();
	}

	/// <summary>
	/// Back to an idle, living cat where it stands.
	/// </summary>
	public void Reset()
	{
		IsDead = false;
		isSleeping = false;
		StopMove();
		animator.ResetTrigger(sleepHash);
		animator.ResetTrigger(wakeHash);
		animator.ResetTrigger(dieHash);
		animator.Play(idleHash, -1, 0);
	}

	public void OnSleepAnimationEnd()
	{
		Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.SLEEP_ANIM_END });
	}

	public void OnWakeAnimationEnd()
	{
		isSleeping = false;
		Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.WAKE_ANIM_END });
	}

	public void OnDeathAnimationEnd()
	{
		Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.DIED });
	}

	public Collider2D GetHitbox()
	{
		return hitBox;
	}

	public Vector3 GetPosition()
	{
		return Game.instance.gameData.player.worldmap.position.Value;
	}

	/// <summary>
	/// Touching an active collectible picks it up: COLLECT is published, a placed collectible's
	/// spawner is marked collected, and the collectible goes back to its pool.
	/// </summary>
	void OnTriggerEnter2D(Collider2D other)
	{
		var collectible = other.GetComponent<Collectible>();
		if (collectible == null || !collectible.isActive || !collectible.cachedCollider.enabled || IsDead)
			return;

		Game.gameStream.Publish(new PlayerEvent
		{
			type = PlayerEvent.EventType.COLLECT,
			collectibleInfo = new PlayerEvent.CollectibleInfo { collectible = collectible }
		});

		if (collectible.spawner != null)
			collectible.spawner.isCollected = true;
		VFXSystem.current.ReturnCollectible(collectible);
	}

	private void Die()
	{
		if (IsDead)
			return;

		IsDead = true;
		StopMove();
		animator.SetTrigger(dieHash);
		Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.DIE });
	}

	/// <summary>
	/// Puts the body at position and writes it to the game data; a jump publishes TELEPORTED.
	/// </summary>
	private void Teleport(Vector3 position, bool publish)
	{
		StopMove();
		rb.position = position;
		cachedTransform.position = position;
		syncedPosition = position;
		Game.instance.gameData.player.worldmap.position.Value = position;

		if (publish)
			Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.TELEPORTED });
	}
}
