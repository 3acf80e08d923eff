using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Lays a trap; its nested effects apply to whatever springs it.
/// </summary>
public class TrapEffect : Effect
{
    [XmlElement("Damage", typeof(DamageEffect))]
    public List<Effect> effects = new List<Effect>();

    public override void SetLevel(int level)
    {
        base.SetLevel(level);
        for (int i = 0; i < effects.Count; i++)
        {
            effects[i].SetLevel(level);
        }
    }
}
