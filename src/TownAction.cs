/// <summary>
/// A town action, naming the town and, where one applies, the quest.
/// </summary>
public class TownAction {
	public enum ActionType {
		ENTER,
		SELECT_QUEST,
		START_QUEST,
		ABANDON_QUEST,
	}

	public ActionType type;
	public string townId;
	public string questId;
}
