using System;
using System.Collections.Generic;
using System.Linq;
using CatQuest.Data.Static;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// The inventory: a tab each for equipment and skills, a widget per item, and the views that
/// describe the selected item. InventoryAction TOGGLE opens and closes it.
/// </summary>
public class InventoryWindow : MonoBehaviour
{
    public enum TabType { None, Equipment, Skill }

    // Shown while the inventory is open; the window itself stays active to hear the stream.
    [SerializeField] GameObject panel;

    // One tab per TabType after None, in that order.
    [SerializeField] InventoryTabWidget[] tabs;
    [SerializeField] EquipmentTabView equipmentTab;
    [SerializeField] EquipmentDetailView equipmentDetail;
    [SerializeField] SkillTabView skillTab;

    [SerializeField] Transform equipContainer;
    [SerializeField] InventoryEquipWidget equipWidgetPrefab;
    [SerializeField] Transform skillContainer;
    [SerializeField] InventorySkillWidget skillWidgetPrefab;

    readonly List<InventoryEquipWidget> equipWidgets = new List<InventoryEquipWidget>();
    readonly List<InventorySkillWidget> skillWidgets = new List<InventorySkillWidget>();
    InventoryEquipWidget selectedEquip;
    InventorySkillWidget selectedSkill;
    EquipData.PartType sortType = EquipData.PartType.Head;
    TabType currentTab = TabType.Equipment;
    static readonly int partCount = Enum.GetValues(typeof(EquipData.PartType)).Length;

    public bool IsOpen { get { return panel.activeSelf; } }

    void Start()
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            TabType tab = (TabType)(i + 1);
            tabs[i].GetComponent<Button>().OnClickAsObservable()
                .Subscribe(_ => SelectTab(tab))
                .AddTo(this);
        }

        var stream = Game.gameStream;

        // Each sort press moves on to the next part, whose gear is then listed first.
        stream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.SORT_EQUIP)
            .Subscribe(_ => SetSortType((EquipData.PartType)(((int)sortType + 1) % partCount)))
            .AddTo(this);

        stream.EventsOfType<EquipmentEvent>()
            .Where(e => e.type == EquipmentEvent.EventType.Equipped || e.type == EquipmentEvent.EventType.Unequipped)
            .Subscribe(_ => {
                equipWidgets.ForEach(w => w.UpdateEquipped());
                SelectEquip(selectedEquip);
            }).AddTo(this);

        stream.EventsOfType<SkillEvent>()
            .Where(e => e.type == SkillEvent.EventType.EQUIPPED || e.type == SkillEvent.EventType.UNEQUIPPED)
            .Subscribe(_ => {
                skillWidgets.ForEach(w => w.UpdateEquipped());
                SelectSkill(selectedSkill);
            }).AddTo(this);

        // A tap on a filled skill slot selects that skill's entry.
        stream.EventsOfType<SkillAction>()
            .Where(a => a.type == SkillAction.ActionType.INVENTORY_SELECT_SKILL && a.skill != null)
            .Subscribe(a => SelectSkill(skillWidgets.Find(w => w.data == a.skill.data)))
            .AddTo(this);

        stream.EventsOfType<InventoryAction>()
            .Where(a => a.type == InventoryAction.ActionType.TOGGLE)
            .Subscribe(a => {
                if (IsOpen) Hide(); else Show(a.tab);
            }).AddTo(this);
    }

    /// <summary>
    /// Builds a widget for every equipment and skill entry and selects the first of each.
    /// Collectibles have no entry in the window.
    /// </summary>
    public void Initialize(InventoryData inv)
    {
        var obtained = Game.instance.gameData.player.equipment.obtained;
        foreach (var item in inv.items)
        {
            switch (item.category)
            {
                case InventoryItemData.Category.Equipment:
                    // Gear in the inventory is owned gear, so the views can look it up by id.
                    if (!obtained.ContainsKey(item.typeId))
                    {
                        obtained.Add(item.typeId, new Equipment(item.typeId, 1));
                    }
                    var equipWidget = Instantiate(equipWidgetPrefab, equipContainer);
                    equipWidget.SetData(item);
                    equipWidget.OnSelect += SelectEquip;
                    equipWidgets.Add(equipWidget);
                    break;
                case InventoryItemData.Category.Skill:
                    Skill skill = Game.instance.skillManager.GetSkillByTypeId(item.typeId);
                    var skillWidget = Instantiate(skillWidgetPrefab, skillContainer);
                    skillWidget.SetData(skill.data);
                    skillWidget.OnSelect += SelectSkill;
                    skillWidgets.Add(skillWidget);
                    break;
            }
        }

        SetSortType(sortType);
        selectedEquip = equipWidgets.FirstOrDefault();
        selectedSkill = skillWidgets.FirstOrDefault();
        SelectTab(currentTab);
    }

    public void Show(TabType tab)
    {
        panel.SetActive(true);
        Game.instance.gameData.system.IsInventoryOpened = true;
        SelectTab(tab);
    }

    public void Hide()
    {
        panel.SetActive(false);
        Game.instance.gameData.system.IsInventoryOpened = false;
        Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.CLOSE_INVENTORY });
    }

    /// <summary>
    /// None keeps the current tab.
    /// </summary>
    public void SelectTab(TabType tab)
    {
        if (tab != TabType.None) currentTab = tab;

        InventoryTabView[] views = { equipmentTab, skillTab };
        for (int i = 0; i < tabs.Length; i++)
        {
            bool selected = i + 1 == (int)currentTab;
            tabs[i].selected = selected;
            views[i].gameObject.SetActive(selected);
        }
        SelectEquip(selectedEquip);
        SelectSkill(selectedSkill);
    }

    // A view shows the selection only while it is shown: a view that was never active has not
    // run its Awake. SelectTab passes the selection on when the view appears.
    void SelectEquip(InventoryEquipWidget widget)
    {
        selectedEquip = widget;
        if (!equipmentTab.gameObject.activeInHierarchy) return;
        equipmentTab.SetSelectedEquipWidget(widget);
        equipmentDetail.SetData(widget == null ? null : Game.instance.equipmentManager.GetEquipment(widget.data.typeId));
    }

    void SelectSkill(InventorySkillWidget widget)
    {
        selectedSkill = widget;
        if (!skillTab.gameObject.activeInHierarchy) return;
        skillTab.SetSelectedEquipWidget(widget);
    }

    /// <summary>
    /// Lists the gear of the given part first, then the following parts in order, each by id.
    /// </summary>
    void SetSortType(EquipData.PartType part)
    {
        sortType = part;
        var sorted = equipWidgets
            .OrderBy(w => ((int)EquipData.Get(w.data.typeId).partType - (int)part + partCount) % partCount)
            .ThenBy(w => w.data.typeId)
            .ToList();
        for (int i = 0; i < sorted.Count; i++)
        {
            sorted[i].transform.SetSiblingIndex(i);
        }
        equipmentTab.SetSortType(part);
    }
}
