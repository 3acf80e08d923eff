/*
 * A game trigger that carries only a skill id.
 */
using UnityEngine;

public class ArcaneTempleTrigger : GameTrigger
{
    public string skillId;
}
