using UnityEngine;
using UniRx;

/// <summary>
/// The player's cat on the world map (Game.instance.player). A position set in
/// gameData.player.worldmap.position from outside (a loaded save) moves its body there.
/// The ends of its sleep, wake and death animations arrive as animator callbacks and are
/// published as PlayerEvents.
/// </summary>
public class PlayerController : MonoBehaviour, ICombatEntity, ICombatAnimationHandler
{
	public Rigidbody2D rb;
	[SerializeField] private Animator animator;
	[SerializeField] private Collider2D hitBox;

	public bool IsDead { get; private set; }

	private Vector3 syncedPosition;

	private int idleHash;
	private int isRunningHash;
	private int sleepHash;
	private int wakeHash;
	private int dieHash;

	void Awake()
	{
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
		var position = Game.instance.gameData.player.worldmap.position.Value;
		if (position != syncedPosition)
		{
			Teleport(position, true);
		}
	}

	public void StopMove()
	{
		animator.SetBool(isRunningHash, false);
	}

	/// <summary>
	/// Lies down for a catnap; OnSleepAnimationEnd publishes SLEEP_ANIM_END.
	/// </summary>
	public void Sleep()
	{
		StopMove();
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
		Wake();
	}

	/// <summary>
	/// Back to an idle, living cat where it stands.
	/// </summary>
	public void Reset()
	{
		IsDead = false;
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
		transform.position = position;
		syncedPosition = position;
		Game.instance.gameData.player.worldmap.position.Value = position;

		if (publish)
			Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.TELEPORTED });
	}
}
