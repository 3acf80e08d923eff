/*
 * Names one completed quest in a save file by its id.
 */
using System;

[Serializable]
public class QuestSaveObject {
	public string id;
}
