/*
 * A game trigger that carries the id of a cave.
 */
using UnityEngine;

public class CaveTrigger : GameTrigger
{
    public string caveId;


}
