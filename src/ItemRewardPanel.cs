/*
 * Shows a reward card for a piece of equipment, either as a newly gained item or as a level-up,
 * and turns every left click into a UI_NEXT player action. Awake loads four stat icons and the
 * equipment stat multiplier. SetData picks a branch by comparing the current level with prevLevel.
 * Both branches fade in the name and picture and compute defense, health, attack and magic through
 * Formula.GetStatValue, in that order, matching the icons and the first four iconTexts. A new item
 * shows fixed values in brown, while a level-up shows the previous values and animates them and
 * the level number to the current ones.
 */
using CatQuest.Data.Static;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UniRx;

public class ItemRewardPanel : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI itemName;
    [SerializeField] Image itemImage;
    [SerializeField] TextMeshProUGUI itemLevel;

    [SerializeField] private Image panel;
    [SerializeField] private Image arrow;
    [SerializeField] List<IconText> iconTexts;
    private Sprite[] icons;
    private Equipment equipment;
    private float equipmentStatMultiplier;
    
    [SerializeField] TextMeshProUGUI hint; //displayed bottom text, under title

    private void Awake()
    {
        // Index order is defense, heart, damage, magic, and must match the value arrays in SetData
        // and the first four entries of iconTexts.
        icons = new Sprite[] { SpriteLoader.Get("Sprites/ui", "UI_statDef"), SpriteLoader.Get("Sprites/ui", "UI_statHeart"), SpriteLoader.Get("Sprites/ui", "UI_statDamage"), SpriteLoader.Get("Sprites/ui", "UI_statMagic") };
        equipmentStatMultiplier = Game.instance.staticGameData.values.playerStats.equipmentStatMultiplier;
    }

    private void Start()
    {
        var stream = Game.gameStream;

        // Bobs the arrow 15 units down and back every 0.2 s with endless loops (-1); it is started
        // once here, not per SetData.
        arrow.rectTransform.DOLocalMoveY(-15.0f, 0.2f)
            .SetLoops(-1, LoopType.Yoyo);
    }
    private void Update()
    {
        // No showing flag is checked here, so each click in any frame this component updates
        // publishes UI_NEXT.
        if (Input.GetMouseButtonDown(0))
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_NEXT });
    }

    public void SetData(Equipment equipment)
    {
        // Equal levels mean the item was just gained; any difference, such as prevLevel 2 and
        // level 3, takes the level-up branch.
        if (equipment.level.Value == equipment.prevLevel)
        {
            //New item equipment event
            var staticData = equipment.staticData;

            itemImage.sprite = SpriteLoader.Get("Sprites/player", staticData.GetFirstSpriteName());
            itemName.text = staticData.name;
            itemImage.SetAlpha(0.0f);
            itemImage.DOFade(1.0f, 0.5f);
            itemName.alpha = 0.0f;
            itemName.DOFade(1.0f, 0.5f);

            // Every stat is scaled by the shared multiplier and the current level only.
            int[] values = {
                Formula.GetStatValue(staticData.stats.defense, equipmentStatMultiplier, equipment.level.Value),
                Formula.GetStatValue(staticData.stats.health, equipmentStatMultiplier, equipment.level.Value),
                Formula.GetStatValue(staticData.stats.attack, equipmentStatMultiplier, equipment.level.Value),
                Formula.GetStatValue(staticData.stats.magic, equipmentStatMultiplier, equipment.level.Value)
            };

            var typography = Game.instance.staticGameData.values.typography;
            var dColor = typography.brownTextColor;

            itemLevel.color = dColor;
            itemLevel.text = equipment.level.Value.ToString();

            for (int i = 0; i < 4; i++)
            {
                IconText stat = iconTexts[i];
                // A stat whose value is 0 hides its row, so an item granting only attack shows
                // just the damage row; its icon and text are still set.
                stat.gameObject.SetActive(values[i] != 0);
                stat.SetIcon(icons[i]);
                stat.SetTextColor(dColor);
                stat.SetText(values[i].ToString());
            }
        }
        else
        {
            //Equipment level up event
            var staticData = equipment.staticData;

            itemImage.sprite = SpriteLoader.Get("Sprites/player", staticData.GetFirstSpriteName());
            itemName.text = staticData.name;
            itemImage.SetAlpha(0.0f);
            itemImage.DOFade(1.0f, 0.5f);
            itemName.alpha = 0.0f;
            itemName.DOFade(1.0f, 0.5f);

            // Stats at the previous level serve as the starting text of each animated row.
            var prev = new int[]{
                Formula.GetStatValue(staticData.stats.defense, equipmentStatMultiplier, equipment.prevLevel),
                Formula.GetStatValue(staticData.stats.health, equipmentStatMultiplier, equipment.prevLevel),
                Formula.GetStatValue(staticData.stats.attack, equipmentStatMultiplier, equipment.prevLevel),
                Formula.GetStatValue(staticData.stats.magic, equipmentStatMultiplier, equipment.prevLevel)
            };

            var current = new int[] {
                Formula.GetStatValue(staticData.stats.defense, equipmentStatMultiplier, equipment.level.Value),
                Formula.GetStatValue(staticData.stats.health, equipmentStatMultiplier, equipment.level.Value),
                Formula.GetStatValue(staticData.stats.attack, equipmentStatMultiplier, equipment.level.Value),
                Formula.GetStatValue(staticData.stats.magic, equipmentStatMultiplier, equipment.level.Value)
            };

            var typography = Game.instance.staticGameData.values.typography;
            var dColor = typography.brownTextColor;
            var bColor = typography.mediumGreenTextColor;
            var wColor = typography.redTextColor;

            for (int i = 0; i < 4; i++)
            {
                IconText stat = iconTexts[i];
                // Visibility follows the current value, so a stat that is 0 now stays hidden even
                // if it was nonzero before.
                stat.gameObject.SetActive(current[i] != 0);
                stat.SetIcon(icons[i]);

                //double param doesn't post animation
                stat.SetText(prev[i].ToString());
                // Passes brown and then green when the new value is zero or more, red when it is
                // negative.
                stat.SetTextAnimated(current[i].ToString(), 0.5f, dColor, current[i] >= 0 ? bColor : wColor );
            }

            // The level text starts at prevLevel so AnimateText has the old number to move from;
            // ref hands over the field itself.
            itemLevel.text = equipment.prevLevel.ToString();
            AnimationUtils.AnimateText<int>(ref itemLevel, equipment.level.Value, 0.5f, 0.5f, dColor, bColor); //Animate Level from prev to current
        }
    }
}
