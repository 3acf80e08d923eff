/*
 * Holds a version 3 save; its fields match the current SaveObject in name and order, except for
 * the mew data that version 4 adds.
 */
using System;
using UnityEngine;

/// <summary>
/// Save file layout of version 3: version 2 plus the quest sub-step indices.
/// </summary>
[Serializable]
public class SaveObjectV3 : BaseSaveObject {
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
	/// <summary>
	/// Sub-step within the main quest's block, kept next to the block index; version 2 had the
	/// index only.
	/// </summary>
	public int mainQuestSubIndex;
	public string sideQuestId;
	public int sideQuestIndex;
	public int sideQuestSubIndex;
	public int unlocks;
	public MetaSaveObject[] monumentsVisited;
	public MetaSaveObject[] cavesCompleted;
}
