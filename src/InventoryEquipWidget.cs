using System;
using CatQuest.Data.Static;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// An equipment entry of the inventory: its sprite, a mark while it is worn, and a button that
/// selects it.
/// </summary>
public class InventoryEquipWidget : MonoBehaviour
{
    [SerializeField] Image icon;
    [SerializeField] GameObject equippedMark;

    public InventoryItemData data { get; private set; }
    public event Action<InventoryEquipWidget> OnSelect;

    public bool isEquipped
    {
        get { return data != null && Array.IndexOf(Game.instance.gameData.player.equipment.equipped, data.typeId) >= 0; }
    }

    void Awake()
    {
        GetComponent<Button>().OnClickAsObservable()
            .Subscribe(_ => {
                if (OnSelect != null) OnSelect(this);
            }).AddTo(this);
    }

    public void SetData(InventoryItemData data)
    {
        this.data = data;
        icon.sprite = SpriteLoader.Get("Sprites/player", EquipData.Get(data.typeId).GetFirstSpriteName());
        UpdateEquipped();
    }

    public void UpdateEquipped()
    {
        equippedMark.SetActive(isEquipped);
    }
}
