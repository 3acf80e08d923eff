using CatQuest.Data.Static;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// The cat as shown in the inventory, wearing the equipped gear.
/// </summary>
public class PlayerEquip : MonoBehaviour
{
    // One image per part, in EquipData.PartType order.
    [SerializeField] Image[] parts;

    void Start()
    {
        UpdateParts();
        Game.gameStream.EventsOfType<EquipmentEvent>()
            .Where(e => e.type == EquipmentEvent.EventType.Equipped || e.type == EquipmentEvent.EventType.Unequipped)
            .Subscribe(_ => UpdateParts())
            .AddTo(this);
    }

    void UpdateParts()
    {
        int[] equipped = Game.instance.gameData.player.equipment.equipped;
        for (int i = 0; i < parts.Length; i++)
        {
            // An empty slot (-1) hides its part.
            int id = equipped[i];
            parts[i].enabled = id != -1;
            parts[i].sprite = id == -1 ? null : SpriteLoader.Get("Sprites/player", EquipData.Get(id).GetFirstSpriteName());
        }
    }
}
