using System;
using System.Collections.Generic;

/// <summary>
/// The player's inventory: every item with its category, type id and count.
/// </summary>
[Serializable]
public class InventoryData
{
    public List<InventoryItemData> items = new List<InventoryItemData>();
}
