using UnityEngine;

/// <summary>
/// The altar object in the world that an ArcaneAltarTrigger belongs to.
/// </summary>
public class ArcaneAltar : MonoBehaviour
{
}
