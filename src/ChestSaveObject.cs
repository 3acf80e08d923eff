using System;

[Serializable]
public class ChestSaveObject {
	public string id;
	// SaveUtil.GetTimestamp ("O" format)
	public string timestamp;
}
