/*
 * Fills the description panel for the skill widget selected in the inventory's skill tab and turns
 * equip-button presses into skill actions. Setting a widget shows or hides the panel and rebuilds
 * it: name, description, and one headline number with a label, taken from the first effect that
 * qualifies. The button shows the OK sprite for an unequipped skill and the NO sprite for an
 * equipped one. Pressing it publishes EQUIP for an equipped skill and INVENTORY_EQUIP_SKILL
 * otherwise.
 */
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx.Triggers;
using UniRx;
using System;

public class SkillTabView : InventoryTabView
{

    [SerializeField] GameObject descGroup;
    [SerializeField] TextMeshProUGUI skillName;
    [SerializeField] TextMeshProUGUI description;
    [SerializeField] Button equipButton;
    [SerializeField] TextMeshProUGUI number;
    [SerializeField] TextMeshProUGUI text;

    const string healFormat = "+{0}";
    const string dmgFormat = "{0}";
    const string buffFormat = "+{0}%";

    InventorySkillWidget widget;
    StringBuilder sb = new StringBuilder();
    Sprite noSprite;
    Sprite okSprite;

    void Awake() {
        noSprite = SpriteLoader.Get("Sprites/ui", "UI_button_NO");
        okSprite = SpriteLoader.Get("Sprites/ui", "UI_button_OK");
    }

    void Start() {
        equipButton.OnPointerDownAsObservable()
        .Subscribe((PointerEventData _) => {
            // A press counts only when it is followed by a pointer up on the button, and nothing
            // is published when no widget is selected.
            equipButton.OnPointerUpAsObservable()
            .Take(1)
            .Subscribe(e2 => {
                if (widget != null) {
                    Game.gameStream.Publish(new SkillAction {
                        type = widget.isEquipped ? SkillAction.ActionType.EQUIP : SkillAction.ActionType.INVENTORY_EQUIP_SKILL,
                        skill = Game.instance.skillManager.GetSkill(widget.data.id)
                    });
                }
            });
        });
    }

    public void SetSelectedEquipWidget(InventorySkillWidget widget) {
        this.widget = widget;
        UpdateDescGroup();
    }

    void UpdateDescGroup() {
        var hasWidget = widget != null;
        descGroup.SetActive(hasWidget);

        if (hasWidget) {
            // The shared builder, number and label are cleared so text from the previously shown
            // skill does not carry over.
            sb.Length = 0;            
            number.text = string.Empty;
            text.text = string.Empty;

            var skill = Game.instance.skillManager.GetSkill(widget.data.id);
            skillName.text = skill.data.name.ToString();

            var data = skill.data;
            for (int i = 0; i < data.effects.Count; i++) {
                var effect = data.effects[i];
                if (effect is DamageEffect || effect is AstropawEffect) {
                    // Damage is the effect's value taken as a percentage of the player's current
                    // magic, floored and at least 1. Value 150 with magic 20 gives 30, and value 1
                    // with magic 20 gives 0.2, which is shown as 1.
                    int dmg = Mathf.Max(1, Mathf.FloorToInt((effect.effectiveValue * 0.01f) * Game.instance.gameData.player.combat.magic.Value));
                    sb.AppendFormat(dmgFormat, dmg);
                    number.SetText(sb);
                    text.text = LocalizationManager.instance.GetString(StringKey.GNR_DMG);
                    break;
                } else if (effect is HealEffect) {
                    // Heals show their raw effective value with a plus sign and are not scaled by
                    // magic.
                    int hp = effect.effectiveValue;
                    sb.AppendFormat(healFormat, hp);
                    number.SetText(sb);
                    text.text = LocalizationManager.instance.GetString(StringKey.GNR_HP);
                    break;
                } else if(effect is TrapEffect) {
                    var trapEffect = effect as TrapEffect;

                    // Inside a trap only a nested damage effect is shown, which ends the outer loop
                    // too; otherwise effect then refers to the last nested effect checked.
                    for(int j=0; j<trapEffect.effects.Count; j++) {
                        effect = trapEffect.effects[j];

                        if(effect is DamageEffect) {
                            int dmg = Mathf.Max(1, Mathf.FloorToInt((effect.effectiveValue * 0.01f) * Game.instance.gameData.player.combat.magic.Value));
                            sb.AppendFormat(dmgFormat, dmg);
                            number.SetText(sb);
                            text.text = LocalizationManager.instance.GetString(StringKey.GNR_DMG);
                            break;                            
                        }
                    }
                    // Without a nested damage hit, the stat-modifier check below still runs, on
                    // the last nested effect.
                    if (effect is DamageEffect) {
                        break;
                    }
               
                }
                // Only physical or magical buffs produce a number, formatted as a percentage and
                // labelled with the damage string; other stat modifiers let the loop continue to
                // later effects.
                if (effect is StatModifierEffect) {
                    var statModifier = effect as StatModifierEffect;
                    if (statModifier.stat == StatType.PhysicalBuff || statModifier.stat == StatType.MagicalBuff) {
                        sb.AppendFormat(buffFormat, statModifier.effectiveValue);
                            number.SetText(sb);
                            text.text = LocalizationManager.instance.GetString(StringKey.GNR_DMG);
                        break;
                    }
                }
            }

            // The description is set for every skill, even when no effect produced a number and
            // the number and label stay empty.
            description.text = Game.instance.skillManager.GetSkillDescription(skill);

            equipButton.image.sprite = !widget.isEquipped ? okSprite : noSprite;
        }

    }
}
