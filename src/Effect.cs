using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// One effect of a skill. value is its strength at level 1; each further level adds
/// valuePerLevel. The owning Skill sets level when its own level changes.
/// </summary>
public abstract class Effect
{
    [XmlAttribute] public int value;
    [XmlAttribute] public int valuePerLevel;

    [XmlIgnore] public int level;

    public int effectiveValue
    {
        get { return value + valuePerLevel * (Mathf.Max(level, 1) - 1); }
    }

    public virtual void SetLevel(int level)
    {
        this.level = level;
    }
}
