using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// A skill entry of the inventory: its icon, a mark while it is in a skill slot, and a button
/// that selects it.
/// </summary>
public class InventorySkillWidget : MonoBehaviour
{
    [SerializeField] Image icon;
    [SerializeField] GameObject equippedMark;

    public SkillData data { get; private set; }
    public event Action<InventorySkillWidget> OnSelect;

    public bool isEquipped
    {
        get
        {
            var skillManager = Game.instance.skillManager;
            return data != null && skillManager.IsEquipped(skillManager.GetSkill(data.id));
        }
    }

    void Awake()
    {
        GetComponent<Button>().OnClickAsObservable()
            .Subscribe(_ => {
                if (OnSelect != null) OnSelect(this);
            }).AddTo(this);
    }

    public void SetData(SkillData data)
    {
        this.data = data;
        icon.sprite = Game.instance.skillManager.GetSkillIcon(data.iconId);
        UpdateEquipped();
    }

    public void UpdateEquipped()
    {
        equippedMark.SetActive(isEquipped);
    }
}
