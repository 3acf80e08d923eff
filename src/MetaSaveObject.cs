using System;

/// <summary>
/// A visited monument or a completed cave.
/// </summary>
[Serializable]
public class MetaSaveObject {
	public string id;
	// SaveUtil.GetTimestamp ("O" format)
	public string timestamp;
}
