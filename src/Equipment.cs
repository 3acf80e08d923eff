using CatQuest.Data.Static;
using UniRx;

/// <summary>
/// A piece of gear the player owns. Its stats scale with its level by the same formula the
/// inventory and reward panels show.
/// </summary>
public class Equipment
{
    public int id;
    public IntReactiveProperty level;
    /// <summary>
    /// The level before the latest change; equal to level when the item has not levelled up.
    /// </summary>
    public int prevLevel;
    public EquipData staticData;

    int lastLevel;

    public Equipment(int id, int level)
    {
        this.id = id;
        staticData = EquipData.Get(id);
        prevLevel = lastLevel = level;
        this.level = new IntReactiveProperty(level);
        // Any level change keeps the old value in prevLevel, for the level-up panel.
        this.level.Subscribe(v => {
            prevLevel = lastLevel;
            lastLevel = v;
        });
    }

    public int health { get { return GetStat(staticData.stats.health); } }
    public int attack { get { return GetStat(staticData.stats.attack); } }
    public int defense { get { return GetStat(staticData.stats.defense); } }
    public int magic { get { return GetStat(staticData.stats.magic); } }

    int GetStat(int baseValue)
    {
        return Formula.GetStatValue(baseValue, Game.instance.staticGameData.values.playerStats.equipmentStatMultiplier, level.Value);
    }
}
