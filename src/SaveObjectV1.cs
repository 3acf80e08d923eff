using System;
using UnityEngine;

/// <summary>
/// Save file layout of version 1, read only to validate old files.
/// </summary>
[Serializable]
public class SaveObjectV1 : BaseSaveObject {
	public int level;
	public int xp;
	public int health;
	public int mana;
	public int defence;
	public int gold;
	public Vector3 checkpoint;
	public EquipmentSaveObject[] equipmentObtained;
	public int[] equipmentEquipped;
	public SkillSaveObject[] skillsObtained;
	public string[] skillsEquipped;
	public ChestSaveObject[] chestsCollected;
	public QuestSaveObject[] questsCompleted;
	public string mainQuestId;
	public int mainQuestIndex;
	public string sideQuestId;
	public int sideQuestIndex;
	public int unlocks;
}
