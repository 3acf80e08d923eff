// COLLECT carries the picked-up collectible.
public class PlayerEvent {
	/// <summary>
	/// PlayerController publishes DIE as the death animation starts and DIED when it ends.
	/// </summary>
	public enum EventType {
		COLLECT,
		DIE,
		DIED,
		LEVELED_UP,
		SLEEP_ANIM_END,
		SLEPT,
		TELEPORTED,
		WAKE_ANIM_END,
	}

	public class CollectibleInfo {
		public Collectible collectible;
	}

	public EventType type;
	public CollectibleInfo collectibleInfo;
}
