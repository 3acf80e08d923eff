/*
 * Represents one equipped-skill slot: it shows the skill's icon or an empty-slot sprite and
 * reports a press-and-release on the icon through OnSelect. When marked selectable, it pulses its
 * ring and icon and brings its hint to full opacity.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using System;

public class SkillDetailSlotWidget : MonoBehaviour {

    [SerializeField] Image ring;
    [SerializeField] Image icon;
    [SerializeField] Image hint;

    Sprite baseSlotImage;
    public Skill skill { get; private set; }
    public event Action<SkillDetailSlotWidget> OnSelect;
    public bool isSelectable { get; private set; }

    void Awake() {
        baseSlotImage = SpriteLoader.Get("Sprites/ui", "UI_skill_empty");
        isSelectable = false;

        icon.OnPointerDownAsObservable()
        .Subscribe(_ => {
            // After each pointer down, only the next pointer up raises OnSelect, so a release
            // counts as a selection once per press.
            icon.OnPointerUpAsObservable()
            .Take(1)
            .Subscribe(e2 => {
                if(OnSelect != null) OnSelect(this);
            });
        });

    }

    public void SetSelectable(bool selectable) {
        isSelectable = selectable;

        if (selectable) {
            // Killing first stops any running looping or easing scale tween, so the endless
            // half-second yoyo between the current scale and 1.1 does not stack on an earlier one.
            ring.transform.DOKill();
            icon.transform.DOKill();

            ring.transform.DOScale(1.1f, .5f).SetLoops(-1, LoopType.Yoyo);
            icon.transform.DOScale(1.1f, .5f).SetLoops(-1, LoopType.Yoyo);

            hint.DOKill();
            hint.DOFade(1f, .25f);
        } else {
            ring.transform.DOKill();
            icon.transform.DOKill();

            ring.transform.DOScale(1f, .5f).SetEase(Ease.OutExpo);
            icon.transform.DOScale(1f, .5f).SetEase(Ease.OutExpo);

            hint.DOKill();
            hint.DOFade(0.4f, .25f);
        }
    }

    public void SetData(Skill skill) {
        this.skill = skill;

        if(skill != null) {
            icon.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.id);
        }
        else {
            icon.sprite = baseSlotImage;
        }
  
    }
}
