using UnityEngine;

/// <summary>
/// Chests of the KitCat shop.
/// </summary>
public class ChestManager : MonoBehaviour {
	/// <summary>
	/// Price in gold of a chest of this type.
	/// </summary>
	public int GetChestCost(ChestType type) {
		var config = Game.instance.staticGameData.values.chestConfig;
		switch (type) {
			case ChestType.Gold:
				return config.goldChestCost;
			case ChestType.Invisible:
				return config.invisibleChestCost;
			default:
				return config.regularChestCost;
		}
	}
}
