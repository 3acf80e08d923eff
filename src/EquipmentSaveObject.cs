/*
 * A serializable save record of one equipment item's id and level.
 */
using System;

[Serializable]
public class EquipmentSaveObject {
	public int id;
	public int level;
}
