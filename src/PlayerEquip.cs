using UnityEngine;

/// <summary>
/// The cat as shown in the inventory test scene (InventoryWindowTest holds it).
/// </summary>
public class PlayerEquip : MonoBehaviour
{
}
