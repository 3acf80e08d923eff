/*
 * Lists a town's unlocked quests in a scroll view using pooled QuestListItem2 objects. While the
 * player is on a side quest, it shows an abandon panel instead, whose button publishes an
 * ABANDON_QUEST town action. SetData rebuilds the list, and UpdatePanel picks the layout;
 * UpdatePanel also runs whenever isOnSideQuest emits. With no side quest and no items, a
 * quests-completed message replaces the list; otherwise ScrollToNextQuest positions the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TownPanel : MonoBehaviour {
    /// <summary>
    /// Gap left above the target quest when scrolling to it. It is also the minimum offset the
    /// target must have before the list scrolls at all.
    /// </summary>
    [SerializeField] private float scrollOffset = 25f;

    public ScrollRect scrollRect;
    public RectTransform contentTransform;

    [SerializeField] private GameObject backgroundLayout;
    [SerializeField] private TextMeshProUGUI backgroundText;
    [SerializeField] private TextMeshProUGUI backgroundTextParagraph;
    [SerializeField] private Button backgroundButton;

    [SerializeField] private GameObject foregroundLayout;
    [SerializeField] private GameObject questList;
    [SerializeField] private GameObject questListItemPrefab;
    public Image closeAction;

    ObjectPool questListItemPool;
    List<QuestListItem2> listItems = new List<QuestListItem2>();
    int selectionIndex = -1;

    void Awake() {
        // The pool starts with eight items and may grow. Handlers are attached once in OnCreate,
        // so reused items never get them twice.
        questListItemPool = ObjectPool.Create(questListItemPrefab, new ObjectPool.Settings {
            initialSize = 8,
            canGrow = true,
            OnCreate = (obj) => {
                obj.transform.SetParent(contentTransform, false);
                obj.SetActive(false);
                QuestListItem2 item = obj.GetComponent<QuestListItem2>();
                item.OnMouseDown += OnMouseDown;
                item.OnMouseUp += OnMouseUp;
            },
            IsActive = (obj) => {
                return obj.activeSelf;
            },
            OnReset = (obj) => {
                obj.SetActive(false);
            }
        });
    }

    void Start() {
        var stream = Game.gameStream;

        this.closeAction.OnPointerClickAsObservable()
            .Subscribe(_ => {
                stream.Publish(new PlayerAction() {
                    type = PlayerAction.ActionType.UI_CLOSE
                });
            });

        Game.instance.gameData.player.quest.isOnSideQuest
            .Subscribe(isOnSideQuest => UpdatePanel(isOnSideQuest)).AddTo(this);

        this.backgroundButton.OnClickAsObservable()
            .Subscribe(_ => {
                AbandonQuest();
            });

        // Scaling the button to zero, rather than deactivating it, hides it while a confirmation
        // window is open. This leaves the active state set by UpdatePanel unchanged, so closing
        // the window restores the button as it was.
        stream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED)
            .Subscribe(e => {
                backgroundButton.gameObject.transform.localScale = Vector3.zero;
            }).AddTo(this);

        stream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED)
            .Subscribe(e => {
                backgroundButton.gameObject.transform.localScale = Vector3.one;
            }).AddTo(this);
    }

    public void SetData(StaticTownData data) {
        listItems.Clear();
        contentTransform.anchoredPosition = Vector2.zero;
        questListItemPool.Reset();

        for (int i = 0; i < data.questIds.Length; i++) {
            string questId = data.questIds[i];
            Quest quest = Game.instance.questManager.GetQuest(questId);
            // Locked quests get no item, so listItems and the empty check in UpdatePanel count
            // only unlocked quests.
            if (!quest.isUnlocked) {
                continue;
            }

            GameObject questItemObj = questListItemPool.Get();
            questItemObj.SetActive(true);
            QuestListItem2 questListItem = questItemObj.GetComponent<QuestListItem2>();
            questListItem.SetData(quest);
            listItems.Add(questListItem);
        }

        // Calls UpdatePanel directly as well, so the layout and scroll position match the new list
        // even when isOnSideQuest has not changed.
        bool isOnSideQuest = Game.instance.gameData.player.quest.isOnSideQuest.Value;
        UpdatePanel(isOnSideQuest);
    }

    void UpdatePanel(bool isOnSideQuest) {
        backgroundText.text = LocalizationManager.instance.GetString(StringKey.QST_ABANDON_QUEST);
        backgroundTextParagraph.text = LocalizationManager.instance.GetString(StringKey.QST_ABANDON_QUEST_NOTICE);

        foregroundLayout.SetActive(!isOnSideQuest);
        backgroundLayout.SetActive(isOnSideQuest);
        questList.SetActive(!isOnSideQuest);
        backgroundButton.gameObject.SetActive(isOnSideQuest);

        if (!isOnSideQuest) {
            // If every quest in the town is still locked, listItems is empty, so the completed
            // message shows with no button.
            if (listItems.Count == 0) {
                backgroundText.text = LocalizationManager.instance.GetString(StringKey.QST_QUESTS_COMPLETED);
                backgroundTextParagraph.text =
                    LocalizationManager.instance.GetString(StringKey.QST_QUESTS_COMPLETED_NOTICE);
                foregroundLayout.SetActive(false);
                backgroundLayout.SetActive(true);
                questList.SetActive(false);
                backgroundButton.gameObject.SetActive(false);
                return;
            }
            else {
                ScrollToNextQuest();
            }
        }
    }

    void AbandonQuest() {
        Game.gameStream.Publish(new TownAction() {
            type = TownAction.ActionType.ABANDON_QUEST
        });
    }

    void OnMouseDown(QuestListItem2 item) {
        item.SetSelected(true);
    }

    void OnMouseUp(QuestListItem2 item) {
        item.SetSelected(false);
    }

    void ScrollToNextQuest() {
        // Forces a layout pass, so the item sizes read below reflect items just activated in
        // SetData.
        Canvas.ForceUpdateCanvases();

        float height = 0;
        float firstActiveQuestHeight = 0;

        for (int i = 0; i < listItems.Count; i++) {
            var listItem = listItems[i];
            // Each match overwrites the one before it, so this ends as the top offset of the last
            // unlocked, incomplete item in list order.
            if (listItem.quest.isUnlocked && !listItem.quest.isComplete) {
                firstActiveQuestHeight = height;
            }

            // Summing item heights in order gives each item's top offset and, at the end, the full
            // content height.
            height += listItem.GetSizeDelta().y;
        }

        var viewportHeight = scrollRect.viewport.rect.height - scrollRect.viewport.sizeDelta.y;

        // Example with five items of height 100, a viewport of 300 and scrollOffset 25: height is
        // 500 and the maximum scroll is 200. A target at 300 gives 200 < 300, so the list scrolls
        // to 200, the bottom. A target at 100 scrolls to 75, and a target at 0 stays at 0.
        if (height > viewportHeight && firstActiveQuestHeight >= scrollOffset) {
            if (height - viewportHeight < firstActiveQuestHeight) {
                scrollRect.content.anchoredPosition =
                    new Vector2(scrollRect.content.anchoredPosition.x, height - viewportHeight);
            }
            else {
                scrollRect.content.anchoredPosition =
                    new Vector2(scrollRect.content.anchoredPosition.x, firstActiveQuestHeight - scrollOffset);
            }
        }
        else {
            scrollRect.content.anchoredPosition =
                new Vector2(scrollRect.content.anchoredPosition.x, 0);
        }
    }
}
