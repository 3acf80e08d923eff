using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

/// <summary>
/// Owns the player's skills: one Skill per id for the whole game, equipping them into the
/// slots of gameData.player.skills.equipped and spending rage when one is used.
/// </summary>
public class SkillManager : MonoBehaviour
{
    public const string DatabasePath = "Database/Skills";
    const string IconSheet = "Sprites/ui";

    Dictionary<string, SkillData> database;
    readonly Dictionary<string, Skill> skills = new Dictionary<string, Skill>();

    void Start()
    {
        var stream = Game.gameStream;

        stream.EventsOfType<SkillAction>()
            .Where(a => a.type == SkillAction.ActionType.EQUIP && a.skill != null)
            .Subscribe(a => {
                // The inventory's remove button sends EQUIP for a skill that is already equipped,
                // so EQUIP toggles: an equipped skill comes off, any other goes into the slot.
                if (IsEquipped(a.skill)) {
                    Unequip(a.skill);
                } else {
                    Equip(a.skill, a.slot);
                }
            }).AddTo(this);

        stream.EventsOfType<SkillAction>()
            .Where(a => a.type == SkillAction.ActionType.USE && a.skill != null)
            .Subscribe(a => Use(a.skill))
            .AddTo(this);
    }

    Dictionary<string, SkillData> Database
    {
        get
        {
            if (database == null) {
                database = XMLUtils.LoadDatabase<SkillData>(DatabasePath);
            }
            return database;
        }
    }

    /// <summary>
    /// The same instance for an id every time; null for an unknown id.
    /// </summary>
    public Skill GetSkill(string id)
    {
        if (id == null) return null;
        Skill skill;
        if (skills.TryGetValue(id, out skill)) return skill;
        SkillData data;
        if (!Database.TryGetValue(id, out data)) return null;
        skill = new Skill(data);
        skills.Add(id, skill);
        return skill;
    }

    /// <summary>
    /// The skill an inventory entry of category Skill stands for.
    /// </summary>
    public Skill GetSkillByTypeId(int typeId)
    {
        SkillData data = Database.Values.FirstOrDefault(d => d.typeId == typeId);
        return data == null ? null : GetSkill(data.id);
    }

    /// <summary>
    /// Callers pass the skill's id, skillId or iconId; each gives the skill's icon.
    /// </summary>
    public Sprite GetSkillIcon(string key)
    {
        SkillData data = Database.Values.FirstOrDefault(d => d.id == key || d.skillId == key || d.iconId == key);
        return SpriteLoader.Get(IconSheet, data != null ? data.iconId : key);
    }

    public string GetSkillDescription(Skill skill)
    {
        // A trap's value is that of the effect it holds.
        Effect effect = skill.data.effects[0];
        var trap = effect as TrapEffect;
        if (trap != null) effect = trap.effects[0];
        return string.Format(skill.data.description, effect.effectiveValue);
    }

    /// <summary>
    /// Gold to raise the skill from its current level to the next; at level 0 it is the price.
    /// </summary>
    public int GetSkillUpgradeCost(Skill skill)
    {
        return skill.data.cost + skill.data.costPerLevel * skill.level;
    }

    public bool IsEquipped(Skill skill)
    {
        return Game.instance.gameData.player.skills.equipped.Contains(skill);
    }

    /// <summary>
    /// Puts the skill in the slot, replacing what was there; a skill sits in one slot only.
    /// </summary>
    public void Equip(Skill skill, int slot)
    {
        var equipped = Game.instance.gameData.player.skills.equipped;
        if (skill == null || slot < 0 || slot >= equipped.Count) return;

        for (int i = 0; i < equipped.Count; i++) {
            if (i != slot && equipped[i] == skill) {
                equipped[i] = null;
            }
        }
        equipped[slot] = skill;

        Game.gameStream.Publish(new SkillEvent { type = SkillEvent.EventType.EQUIPPED, skill = skill });
    }

    public void Unequip(Skill skill)
    {
        var equipped = Game.instance.gameData.player.skills.equipped;
        bool removed = false;
        for (int i = 0; i < equipped.Count; i++) {
            if (skill != null && equipped[i] == skill) {
                equipped[i] = null;
                removed = true;
            }
        }
        if (removed) {
            Game.gameStream.Publish(new SkillEvent { type = SkillEvent.EventType.UNEQUIPPED, skill = skill });
        }
    }

    /// <summary>
    /// Every skill back to not obtained, with no rage.
    /// </summary>
    public void ResetSkills()
    {
        foreach (var skill in skills.Values) {
            skill.level = 0;
            skill.rage = 0;
        }
    }

    void Use(Skill skill)
    {
        // Rage above the cost is kept.
        if (skill.rage < skill.data.rageCost) return;
        skill.rage -= skill.data.rageCost;
        Game.gameStream.Publish(new SkillEvent { type = SkillEvent.EventType.USED, skill = skill });
    }
}
