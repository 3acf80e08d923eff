/// <summary>
/// On SPAWN, EnemyManager places an enemy of this spawner's kind.
/// </summary>
public class EnemySpawnerEvent {
	public enum EventType {
		SPAWN,
		CLEARED,
	}

	public EventType type;
	public EnemySpawner spawner;
}
