using System;

/// <summary>
/// One inventory entry. typeId is the equipment id for Equipment, the skill's typeId for Skill
/// and the collectible kind for Collectible.
/// </summary>
[Serializable]
public class InventoryItemData
{
    public enum Category { Equipment, Collectible, Skill }

    public Category category;
    public int typeId;
    public int count;

    public InventoryItemData(Category category, int typeId, int count)
    {
        this.category = category;
        this.typeId = typeId;
        this.count = count;
    }
}
