using UnityEngine;

/// <summary>
/// A collectible placed in a scene. VFXSystem spawns its item each time the scene is activated
/// until it is collected.
/// </summary>
public class CollectibleSpawner : MonoBehaviour
{
	public Collectible.Type type;
	public int value;
	public bool isCollected;
}
