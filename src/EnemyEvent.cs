/// <summary>
/// EnemyManager marks the enemy dying on DIE and returns it to its pool on DIED or DESPAWN.
/// </summary>
public class EnemyEvent {
	public enum EventType {
		DIE,
		DIED,
		DESPAWN,
	}

	public EventType type;
	public Enemy enemy;
}
