using System;

/// <summary>
/// Record of a town: its quest board lists questIds in this order.
/// </summary>
[Serializable]
public class StaticTownData
{
	public string[] questIds = new string[0];
}
