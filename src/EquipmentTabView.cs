/*
 * Shows the details of the equipment widget picked in the equipped menu and turns its two buttons
 * into game-stream actions. A caller passes the picked widget to SetSelectedEquipWidget, which
 * stores it and refreshes the description panel with the item name, level and nonzero stats
 * computed through Formula.GetStatValue. The equip button then publishes EQUIP or UNEQUIP for that
 * widget's equipment, and the sort button publishes SORT_EQUIP. SetSortType only swaps the sort
 * icon to match a part type.
 */
using CatQuest.Data.Static;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Equipped Menu 에서 장비 정보.
/// </summary>
public class EquipmentTabView : InventoryTabView
{
    [SerializeField] GameObject descGroup = null;

    [SerializeField] TextMeshProUGUI itemNameText = null;
    [SerializeField] TextMeshProUGUI itemLevelText = null;

    [SerializeField] GameObject bonusGroup = null;
    [SerializeField] TextMeshProUGUI bonusText = null;

    [SerializeField] Button equipButton = null;

    /// <summary>
    /// Collected in Awake, inactive children included; each entry shows one stat and is matched by
    /// index to the stats array built in UpdateDescGroup.
    /// </summary>
    IconText[] iconTexts;

    /// <summary>
    /// Currently picked widget; null hides the description panel and makes the equip button do
    /// nothing.
    /// </summary>
    InventoryEquipWidget widget;

    [SerializeField] Button sortButton = null;
    [SerializeField] Image sortButtonIcon = null;
    Sprite headIcon;
    Sprite bodyIcon;
    Sprite weaponIcon;
    Sprite okButtonSprite;
    Sprite noButtonSprite;

    [SerializeField] GameObject nakedCatGroup = null;

    void Awake()
    {
        iconTexts = GetComponentsInChildren<IconText>(true);
        headIcon = SpriteLoader.Get("Sprites/ui", "UI_icon_head");
        bodyIcon = SpriteLoader.Get("Sprites/ui", "UI_icon_body");
        weaponIcon = SpriteLoader.Get("Sprites/ui", "UI_icon_weapon");
        okButtonSprite = SpriteLoader.Get("Sprites/ui", "UI_button_OK");
        noButtonSprite = SpriteLoader.Get("Sprites/ui", "UI_button_NO");
    }

    void Start()
    {
        equipButton.OnClickAsObservable()
            .Subscribe(_ =>
            {
                if (widget != null)
                {
                    // The action type follows the widget's isEquipped flag at click time, so the
                    // same button toggles between equipping and unequipping.
                    Game.gameStream.Publish(new EquipmentAction()
                    {
                        type = widget.isEquipped ? EquipmentAction.ActionType.UNEQUIP : EquipmentAction.ActionType.EQUIP,
                        equipment = Game.instance.equipmentManager.GetEquipment(widget.data.typeId)
                    });
                }
            }
            );

        sortButton.OnPointerDownAsObservable()
            .Subscribe(e => {
                // Each press subscribes a one-shot listener for the next release, so the sort
                // action is published on release, once per press-and-release pair.
                sortButton.OnPointerUpAsObservable()
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        Game.gameStream.Publish(new PlayerAction()
                        {
                            type = PlayerAction.ActionType.SORT_EQUIP
                        });
                    });
            });
    }

    public void SetSelectedEquipWidget(InventoryEquipWidget widget)
    {
        this.widget = widget;
        UpdateDescGroup();
    }

    public void SetSortType(EquipData.PartType sortType)
    {
        // Any other part type leaves the previous icon in place.
        switch (sortType)
        {
            case EquipData.PartType.Head:
                sortButtonIcon.sprite = headIcon;
                break;
            case EquipData.PartType.Body:
                sortButtonIcon.sprite = bodyIcon;
                break;
            case EquipData.PartType.Weapon:
                sortButtonIcon.sprite = weaponIcon;
                break;
        }
    }

    void UpdateDescGroup()
    {
        if (widget == null)
        {
            descGroup.SetActive(false);
            return;
        }

        descGroup.SetActive(true);

        Equipment equip = Game.instance.equipmentManager.GetEquipment(widget.data.typeId);
        EquipData staticData = equip.staticData;

        // Order must match iconTexts: index 0 is defense, 1 health, 2 attack, 3 magic, so
        // iconTexts must hold at most four entries.
        int[] stats = new int[] { staticData.stats.defense, staticData.stats.health, staticData.stats.attack, staticData.stats.magic };

        // The NO sprite marks an item that is already equipped, since pressing the button would
        // unequip it.
        equipButton.image.sprite = widget.isEquipped ? noButtonSprite : okButtonSprite;

        itemNameText.text = staticData.name;
        itemLevelText.text = string.Format(LocalizationManager.instance.GetString(StringKey.GNR_LEVEL_FORMAT), equip.level);

        for (int i = 0; i < iconTexts.Length; i++)
        {
            // A zero stat hides its icon; nonzero values are scaled by the equipment stat
            // multiplier and the item's level before being shown.
            iconTexts[i].gameObject.SetActive(stats[i] != 0);
            iconTexts[i].SetText(Formula.GetStatValue(stats[i], Game.instance.staticGameData.values.playerStats.equipmentStatMultiplier, equip.level.Value).ToString());
        }
    }
}
