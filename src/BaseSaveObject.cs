using System;

/// <summary>
/// Header shared by every save file version. Fields are written first, in this order.
/// </summary>
[Serializable]
public class BaseSaveObject {
	public int version;
	public string timestamp;
	public string salt;
	public string hash;
}
