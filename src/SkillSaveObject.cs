/*
 * Saved form of one skill: its database id and the level it has reached.
 */
using System;

[Serializable]
public class SkillSaveObject {
	public string id;
	public int level;
}
