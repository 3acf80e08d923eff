using System;

/// <summary>
/// An entity's basic attack, set in the inspector and carried by CombatEvent ATTACK to the combat
/// system that resolves it.
/// </summary>
[Serializable]
public class Attack
{
}
