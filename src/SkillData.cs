using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Static skill record from Database/Skills. id keys the database and the saves; skillId names
/// the kind of skill (cast effect); iconId is the icon sprite in Sprites/ui; typeId is the
/// skill's number in the inventory. description may hold {0} for the first effect's value.
/// The cost of the next level is cost + costPerLevel * level.
/// </summary>
[XmlType("Skill")]
public class SkillData
{
    [XmlAttribute] public string id;
    [XmlAttribute] public int typeId;
    [XmlAttribute] public string skillId;
    [XmlAttribute] public string iconId;
    [XmlAttribute] public string name;
    [XmlAttribute] public string description;
    [XmlAttribute] public int maxLevel;
    [XmlAttribute] public int rageCost;
    [XmlAttribute] public string hitVfxId;
    [XmlAttribute] public int cost;
    [XmlAttribute] public int costPerLevel;

    [XmlElement("Damage", typeof(DamageEffect))]
    [XmlElement("Astropaw", typeof(AstropawEffect))]
    [XmlElement("Heal", typeof(HealEffect))]
    [XmlElement("Trap", typeof(TrapEffect))]
    [XmlElement("StatModifier", typeof(StatModifierEffect))]
    public List<Effect> effects = new List<Effect>();
}
