/// <summary>
/// Quest-flow events on Game.gameStream. OBJECT_SHOWN and OBJECT_HIDDEN come from QuestObject
/// without questId or block, so Quest matches them by count only.
/// </summary>
public class QuestEvent {
	public enum EventType {
		OBJECTIVE_START,
		OBJECTIVE_END,
		OBJECTIVE_TRIGGER_ENTER,
		OBJECTIVE_TRIGGER_EXIT,
		QUEST_BLOCK_COMPLETE,
		QUEST_COMPLETE,
		QUEST_COMPLETE_ANIM_END,
		QUESTLINE_COMPLETE,
		SHOW_OBJECT,
		OBJECT_SHOWN,
		HIDE_OBJECT,
		OBJECT_HIDDEN,
		RESET_OBJECT,
		SHOW_MESSAGE,
	}

	public EventType type;
	public string questId;
	public QuestBlock block;
	public ObjectiveType objectiveType;
	public string triggerId;
	public string spawnerId;
	public string[] messages;
}
