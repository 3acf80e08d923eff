/*
 * A game trigger subtype that declares nothing beyond its base.
 */
using UnityEngine;

public class KitCatTrigger : GameTrigger
{
}
