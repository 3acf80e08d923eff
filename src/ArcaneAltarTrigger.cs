/*
 * A game trigger that carries a skill id and the altar it belongs to.
 */
using UnityEngine;

public class ArcaneAltarTrigger : GameTrigger
{
    public string skillId;
    public ArcaneAltar altar;
}
