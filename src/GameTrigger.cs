using UnityEngine;

/// <summary>
/// Base of the world map triggers. A player mover entering or leaving the trigger's 2D collider
/// calls OnEnter or OnExit, which publish WorldMapTriggerEvent ENTER or EXIT for this trigger.
/// </summary>
public class GameTrigger : MonoBehaviour
{
	public string triggerId;

	/// <summary>
	/// Puts the object on the GameTrigger layer and makes its collider a trigger.
	/// </summary>
	protected virtual void Awake()
	{
		gameObject.layer = LayerMask.NameToLayer("GameTrigger");
		GetComponent<Collider2D>().isTrigger = true;
	}

	protected void OnTriggerEnter2D(Collider2D other)
	{
		if (IsPlayerMover(other))
			OnEnter();
	}

	protected void OnTriggerExit2D(Collider2D other)
	{
		if (IsPlayerMover(other))
			OnExit();
	}

	public virtual void OnEnter()
	{
		Game.gameStream.Publish(new WorldMapTriggerEvent { type = WorldMapTriggerEvent.EventType.ENTER, trigger = this });
	}

	public virtual void OnExit()
	{
		Game.gameStream.Publish(new WorldMapTriggerEvent { type = WorldMapTriggerEvent.EventType.EXIT, trigger = this });
	}

	// Only the player, walking or flying, sets triggers off.
	private static bool IsPlayerMover(Collider2D other)
	{
		int layer = other.gameObject.layer;
		return layer == LayerMask.NameToLayer("PlayerMover") || layer == LayerMask.NameToLayer("PlayerMoverFlying");
	}
}
