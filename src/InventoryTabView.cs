/*
 * Empty MonoBehaviour base that tab views such as the equipment view derive from.
 */
using UnityEngine;

public class InventoryTabView : MonoBehaviour
{
}
