/// <summary>
/// A skill of the player. level 0 means not obtained yet; rage fills up in combat and
/// using the skill spends data.rageCost of it.
/// </summary>
public class Skill
{
    public readonly SkillData data;
    public int rage;

    int _level;
    public int level
    {
        get { return _level; }
        set
        {
            _level = value;
            // The effects' values follow the skill's level.
            for (int i = 0; i < data.effects.Count; i++)
            {
                data.effects[i].SetLevel(value);
            }
        }
    }

    public Skill(SkillData data)
    {
        this.data = data;
        level = 0;
    }
}
