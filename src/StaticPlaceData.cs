using System;

/// <summary>
/// Record of a place on the world map, attached to map objects.
/// </summary>
[Serializable]
public class StaticPlaceData
{
}
