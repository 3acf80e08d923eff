using CatQuest.Data.Static;
using UnityEngine;
using UniRx;

/// <summary>
/// Puts the player's gear on and off: gameData.player.equipment.equipped holds an equipment id per
/// part (-1 for none), and the worn gear's stats are the modifiers of the player's combat stats.
/// </summary>
public class EquipmentManager : MonoBehaviour
{
    void Start()
    {
        var stream = Game.gameStream;

        // The inventory sends UNEQUIP only for the worn item, which sits in its part's slot.
        stream.EventsOfType<EquipmentAction>()
            .Subscribe(a => {
                var part = a.equipment.staticData.partType;
                if (a.type == EquipmentAction.ActionType.EQUIP) {
                    Equip(a.equipment.id, part);
                } else {
                    UnEquip(part);
                }
            }).AddTo(this);

        // A worn item that levels up changes the player's stats too.
        stream.EventsOfType<EquipmentEvent>()
            .Where(e => e.type == EquipmentEvent.EventType.Upgraded)
            .Subscribe(_ => UpdatePlayerStats())
            .AddTo(this);
    }

    /// <summary>
    /// An obtained item by id; null if the player does not own it.
    /// </summary>
    public Equipment GetEquipment(int id)
    {
        Equipment equipment;
        Game.instance.gameData.player.equipment.obtained.TryGetValue(id, out equipment);
        return equipment;
    }

    /// <summary>
    /// Wears an obtained item in the part's slot, replacing what was there.
    /// </summary>
    public void Equip(int id, EquipData.PartType part)
    {
        Equipment equipment = GetEquipment(id);
        if (equipment == null) return;

        Game.instance.gameData.player.equipment.equipped[(int)part] = id;
        UpdatePlayerStats();
        Game.gameStream.Publish(new EquipmentEvent { type = EquipmentEvent.EventType.Equipped, equipment = equipment });
    }

    public void UnEquip(EquipData.PartType part)
    {
        int[] equipped = Game.instance.gameData.player.equipment.equipped;
        int id = equipped[(int)part];
        if (id == -1) return;

        equipped[(int)part] = -1;
        UpdatePlayerStats();
        Game.gameStream.Publish(new EquipmentEvent { type = EquipmentEvent.EventType.Unequipped, equipment = GetEquipment(id) });
    }

    void UpdatePlayerStats()
    {
        int health = 0, attack = 0, defense = 0, magic = 0;
        foreach (int id in Game.instance.gameData.player.equipment.equipped) {
            Equipment equipment = id == -1 ? null : GetEquipment(id);
            if (equipment == null) continue;
            health += equipment.health;
            attack += equipment.attack;
            defense += equipment.defense;
            magic += equipment.magic;
        }

        var combat = Game.instance.gameData.player.combat;
        combat.hp.modifier = health;
        combat.attack.modifier = attack;
        combat.defence.modifier = defense;
        combat.magic.modifier = magic;

        // Taking gear off can lower a maximum below the current value.
        combat.currentHealth.Value = Mathf.Min(combat.currentHealth.Value, combat.hp.Value);
        combat.currentDefence.Value = Mathf.Min(combat.currentDefence.Value, combat.defence.Value);
    }
}
