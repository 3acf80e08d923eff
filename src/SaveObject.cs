using System;
using UnityEngine;

/// <summary>
/// The current save file (version 4). The field order is the file layout; older versions are the
/// SaveObjectV1-V3 classes, which SaveUtil.Patch brings up to this one.
/// </summary>
[Serializable]
public class SaveObject : BaseSaveObject {
	public int level;
	public int xp;
	public int health;
	public int mana;
	public int defence;
	public int gold;
	public Vector3 checkpoint;
	public EquipmentSaveObject[] equipmentObtained;
	// One slot per EquipData.PartType, -1 when empty
	public int[] equipmentEquipped;
	public SkillSaveObject[] skillsObtained;
	// Four skill slots, null or empty when empty
	public string[] skillsEquipped;
	public ChestSaveObject[] chestsCollected;
	public QuestSaveObject[] questsCompleted;
	public string mainQuestId;
	public int mainQuestIndex;
	public int mainQuestSubIndex;
	public string sideQuestId;
	public int sideQuestIndex;
	public int sideQuestSubIndex;
	// (int)Unlockables
	public int unlocks;
	public MetaSaveObject[] monumentsVisited;
	public MetaSaveObject[] cavesCompleted;
	public MewSaveObject mew;
}
