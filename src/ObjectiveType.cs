/// <summary>
/// Picks what Quest.RunObjective waits for: trigger entry, spawner cleared, or cave completed.
/// </summary>
public enum ObjectiveType {
	GOTO,
	SPAWNER,
	CAVE,
	EVENT,
}
