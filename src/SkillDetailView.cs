/*
 * Drives the equipped-skill slots in the inventory and the flow for equipping a skill into one of
 * them. An INVENTORY_EQUIP_SKILL action toggles equip mode and remembers the chosen skill. In
 * equip mode every slot is selectable, and a slot press publishes INVENTORY_EQUIP_SLOT with its
 * index, which is turned into an EQUIP action carrying the remembered skill. An EQUIPPED event,
 * closing the inventory or INVENTORY_EQUIP_CANCEL clears the selection and leaves equip mode.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Triggers;
using UniRx;
using TMPro;
using DG.Tweening;

public class SkillDetailView : MonoBehaviour
{

    [SerializeField] RectTransform[] pcSlotTransforms;
    [SerializeField] RectTransform[] mobileSlotTransforms;

    [SerializeField] SkillDetailSlotWidget[] slots;

    [SerializeField] Image tabHintL;
    [SerializeField] Image tabHintR;

    ReactiveCollection<Skill> equipped;
    [SerializeField] TextMeshProUGUI instruction;

    Skill selectedSkill;

    bool isEquipMode;

    void Awake() {
        // Slot contents are refreshed whenever an entry in this collection is replaced.
        equipped = Game.instance.gameData.player.skills.equipped;
        equipped.ObserveReplace()
        .AsUnitObservable()
        .Merge()
        .Subscribe(e => {
            UpdateSlots();
        });
    }

    void Start() {

        GameStream events = Game.gameStream;


        for(int i = 0; i < slots.Length; i++) {
            // Slots are placed at the mobile layout anchors, matched by index, so
            // mobileSlotTransforms needs at least as many entries as slots.
            slots[i].transform.position = mobileSlotTransforms[i].transform.position;
        }

        for(int i = 0; i < slots.Length; i++) {
            slots[i].OnSelect += OnSelect;
        }

        Game.gameStream.EventsOfType<SkillAction>()
        .Where(a => a.type == SkillAction.ActionType.INVENTORY_EQUIP_SKILL)
        .Subscribe(a => {

            // A second equip request while already in equip mode acts as a toggle and cancels it
            // instead of switching skills.
            if(isEquipMode) {
                selectedSkill = null;
                DisableEquipMode();
            } else {
                selectedSkill = a.skill;
                EnableEquipMode(); 
            }
        });

        Game.gameStream.EventsOfType<PlayerAction>()
        .Where(a => a.type == PlayerAction.ActionType.CLOSE_INVENTORY)
        .Subscribe(a => {
            selectedSkill = null;
            DisableEquipMode();
       });

        Game.gameStream.EventsOfType<SkillEvent>()
        .Where(e => e.type == SkillEvent.EventType.EQUIPPED)
        .Subscribe(a => {
            selectedSkill = null;
            DisableEquipMode();
        });

        Game.gameStream.EventsOfType<SkillAction>()
        .Where(a => a.type == SkillAction.ActionType.INVENTORY_EQUIP_SLOT)
        .Subscribe(a => {
            // The slot index comes from OnSelect, and the skill comes from the earlier
            // INVENTORY_EQUIP_SKILL request.
            Game.gameStream.Publish(new SkillAction {
                type = SkillAction.ActionType.EQUIP,
                skill = selectedSkill,
                slot = a.slot,
            });
        });

        Game.gameStream.EventsOfType<SkillAction>()
        .Where(a => a.type == SkillAction.ActionType.INVENTORY_EQUIP_CANCEL)
        .Subscribe(a => {
            selectedSkill = null;
            DisableEquipMode();
        });

        UpdateSlots();
        DisableEquipMode();
    }

    void UpdateSlots() {
        for (int i = 0; i < slots.Length; i++) {
            // Slot i mirrors equipped[i], so the collection must hold at least slots.Length
            // entries; a null entry shows the empty-slot sprite.
            slots[i].SetData(equipped[i]);
        }
    }

    void OnSelect(SkillDetailSlotWidget widget) {
        // NOT equipping a skill? Select the skill and display the description
        // IS equpping a skill? Equip the skill.

        if (widget.isSelectable) {
            // Every slot is made unselectable before publishing, but isEquipMode stays true until
            // an EQUIPPED, cancel or close event arrives.
            for (int i = 0; i < slots.Length; i++) {
                slots[i].SetSelectable(false);
                if(slots[i] == widget) {
                    Game.gameStream.Publish(new SkillAction {
                        type = SkillAction.ActionType.INVENTORY_EQUIP_SLOT,
                        slot = i,
                    });
                }
            }
        } else { 
            if(widget.skill != null) {
                Game.gameStream.Publish(new SkillAction {
                    type = SkillAction.ActionType.INVENTORY_SELECT_SKILL,
                    skill = widget.skill,
                });

            }
        }
    }

    void EnableEquipMode() {
        isEquipMode = true;

        instruction.DOKill();
        instruction.color = Game.instance.staticGameData.values.typography.brownTextColor;
        // The instruction pulses in scale and in colour, between the brown text colour and a fixed
        // colour, every half second until DisableEquipMode kills it.
        instruction.DOScale(1.1f, .5f).SetLoops(-1, LoopType.Yoyo);
        instruction.DOColor(new Color32(174, 110, 0, 255), .5f).SetLoops(-1, LoopType.Yoyo);

        tabHintL.DOKill();
        tabHintL.DOFade(0.4f, .25f);
        tabHintR.DOKill();
        tabHintR.DOFade(0.4f, .25f);

        for (int i = 0; i < slots.Length; i++) {
            slots[i].SetSelectable(true);
        }
    }

    void DisableEquipMode() {
        instruction.DOKill();
        // Fading to zero alpha hides the instruction; EnableEquipMode sets the colour again before
        // pulsing, so it reappears.
        instruction.DOFade(0, .5f).SetEase(Ease.OutExpo);

        tabHintL.DOKill();
        tabHintL.DOFade(1f, .25f);
        tabHintR.DOKill();
        tabHintR.DOFade(1f, .25f);

        for (int i = 0; i < slots.Length; i++) {
            slots[i].SetSelectable(false);
        }

        isEquipMode = false;
    }
}
