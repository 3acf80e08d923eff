/*
 * A component holding the StaticPlaceData reference set for a world map object.
 */
using UnityEngine;

public class WorldMapObject : MonoBehaviour {

	public StaticPlaceData place;

}
