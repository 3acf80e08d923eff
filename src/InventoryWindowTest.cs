/*
 * Fills the player inventory in the assigned GameData with sample equipment, collectibles and
 * skills, then shows it in the assigned InventoryWindow. Equipment data and the player and UI
 * sprite sheets are loaded before any item is added.
 */
using UnityEngine;
using CatQuest.Data.Static;

public class InventoryWindowTest : MonoBehaviour {

	
	[SerializeField] InventoryWindow m_Window;
	[SerializeField] GameData m_Data;
	[SerializeField] PlayerEquip m_PlayerEquip;

	void Start() {
		EquipData.Load("Data/CSV/equipments");
		SpriteLoader.LoadSpriteSheet("Sprites/player");
		SpriteLoader.LoadSpriteSheet("Sprites/ui");

		InventoryData inv = m_Data.player.inventory;
		
		// This adds 30 equipment entries, ids 3 through 32, each with a last argument of 1; 36
		// entries are added in all.
		for(int i = 3; i < 33; i++) {
			inv.items.Add(new InventoryItemData(InventoryItemData.Category.Equipment, i, 1));
		}
		inv.items.Add(new InventoryItemData(InventoryItemData.Category.Collectible, 1, 2));
		inv.items.Add(new InventoryItemData(InventoryItemData.Category.Collectible, 2, 3));
		inv.items.Add(new InventoryItemData(InventoryItemData.Category.Skill, 1, 1));
		inv.items.Add(new InventoryItemData(InventoryItemData.Category.Skill, 2, 1));
		inv.items.Add(new InventoryItemData(InventoryItemData.Category.Skill, 3, 1));
		inv.items.Add(new InventoryItemData(InventoryItemData.Category.Skill, 4, 1));
		
		m_Window.Initialize(inv);
	}

	
	
}
