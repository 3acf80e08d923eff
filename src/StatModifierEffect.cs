using System.Xml.Serialization;

/// <summary>
/// Raises a stat of the caster; effectiveValue is a percentage.
/// </summary>
public class StatModifierEffect : Effect
{
    [XmlAttribute] public StatType stat;
}
