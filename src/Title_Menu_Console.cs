/*
 * Runs a two-page title menu, a normal page and a mew page, each a row of text items that can be
 * driven by pointer, by controller or by PlayerAction input. Init inserts dividers and hooks up
 * pointer events, arrow buttons and reactive subscriptions. HandlePlayerAction moves
 * _selectionIndex and _pageIndex, and UpdateMenu repaints colours and scales from those two
 * values. Page flips are published to Game.gameStream as UI_PAGE_LEFT/UI_PAGE_RIGHT actions rather
 * than done in place. The flip code slides the scroll content and raises OnMenuChange when the
 * slide tween completes. The navigation code treats each row as indices 0 to 2, and -1 means
 * nothing is highlighted.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class Title_Menu_Console : TitleMenuBase
{

    public event Action OnNormalNewGameSelect;
    public event Action OnNormalContinueSelect;
    public event Action OnMewNewGameSelect;
    public event Action OnMewContinueSelect;
    public event Action OnSettingsSelect;
    /// <summary>
    /// Raised from the OnComplete of the page-scroll tween, so it fires once the slide has finished
    /// rather than when the page index changes.
    /// </summary>
    public event Action OnMenuChange;

    /// <summary>
    /// Highlighted item on the current page, or -1 for none. One index serves both pages, so
    /// flipping pages keeps the same position unless continue must fall back to new game.
    /// </summary>
    private int _selectionIndex;
    public int SelectionIndex
    {
        get { return _selectionIndex; }
    }

    /// <summary>
    /// Expected to run once during setup. Each loop runs from the last text down to index 1 and
    /// inserts a divider at that text's sibling slot, which pushes the text one place later. Three
    /// texts therefore get two dividers, between neighbours, and none before the first.
    /// </summary>
    public void Init()
    {
        for (int index = texts.Count - 1; index > 0; index--) {
            int siblingIndex = texts[index].transform.GetSiblingIndex();
            GameObject go = Instantiate(HGroupDividerPrefab, normalRectTransform);
            go.GetComponent<Image>().color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
            go.transform.SetSiblingIndex(siblingIndex);
        }
        for (int index = mewGameTexts.Count - 1; index > 0; index--) {
            int siblingIndex = mewGameTexts[index].transform.GetSiblingIndex();
            GameObject go = Instantiate(HGroupDividerPrefab, mewRectTransform);
            go.GetComponent<Image>().color = Color.white;
            go.transform.SetSiblingIndex(siblingIndex);
        }
        SetupPointerEvents(texts);
        SetupPointerEvents(mewGameTexts);
        leftArrow.OnButtonPress += LeftArrow_OnButtonPress;
        rightArrow.OnButtonPress += RightArrow_OnButtonPress;
        // Starts with nothing highlighted. Because the field defaults to 0, this call counts as a
        // change and plays the select sound.
        UpdateSelection(-1);
        // With a controller there is no hover to pick an item, so one is chosen: continue (1) if a
        // normal save exists, otherwise new game (0). This subscription lives as long as the
        // component; the others are tied to subs.
        Game.instance.input.HasController.Subscribe(v => {
            if (v) {
                _selectionIndex = 0;
                if (Game.instance.saveManager.HasSavedGame()) {
                    _selectionIndex = 1;
                }
                UpdateSelection(_selectionIndex);
            }
        }).AddTo(this);

        // Mew being locked hides the arrows, the button hints and the whole mew page. Strings are
        // refreshed afterwards, once the visible set has changed.
        Game.instance.gameData.mew.isUnlocked.Subscribe(v => {
            leftArrow.gameObject.SetActive(v);
            rightArrow.gameObject.SetActive(v);
            mewRectTransform.gameObject.SetActive(v);
            leftButtonHint.gameObject.SetActive(v);
            rightButtonHint.gameObject.SetActive(v);
            LocalizationManager.instance.UpdateStrings();
        }).AddTo(subs);

        // Clicking the mew notification does the same as pressing the right arrow.
        mewGameNotif.OnPointerClickAsObservable().Subscribe(_ => {
            RightArrow_OnButtonPress();
        }).AddTo(subs);

    }

    /// <summary>
    /// The sound plays only when the index actually changes, but the menu is always repainted, so a
    /// page flip that keeps the same index still redraws.
    /// </summary>
    private void UpdateSelection(int index)
    {
        if (_selectionIndex != index) {
            _selectionIndex = index;
            Game.instance.audioManager.PlayButtonSelect();
        }
        UpdateMenu();
    }

    /// <summary>
    /// Only the current page is styled. The other page's items have their tweens killed and are
    /// scaled back to 1, so a 1.25 tween still running from before the flip cannot finish after the
    /// reset.
    /// </summary>
    public void UpdateMenu()
    {
        if (_pageIndex == 0) {
            topLine.color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
            bottomLine.color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
            paw.DOFade(0, 0.25f).SetEase(Ease.InCubic);
            mewGameNotifCanvasGroup.DOFade(1, 0.25f).SetEase(Ease.OutCubic);
            for (int index = 0; index < mewGameTexts.Count; index++) {
                mewGameTexts[index].transform.DOKill();
                mewGameTexts[index].transform.DOScale(1, 0.2f).SetEase(Ease.Linear);
            }
            for (int index = 0; index < texts.Count; index++) {
                // The continue item is greyed when there is no save, and it is skipped for gold
                // and scaling. Hovering it (selection 1) therefore leaves it grey. With selection
                // -1 no index matches, so every enabled item returns to scale 1.
                if (texts[index] == texts[1] && !Game.instance.saveManager.HasSavedGame()) {
                    texts[index].color = Color.gray;
                } else {
                    texts[index].color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
                    if (index == _selectionIndex) {
                        texts[index].color = Game.instance.staticGameData.values.typography.goldTextColor;
                        texts[index].transform.DOScale(1.25f, 0.2f).SetEase(Ease.OutExpo);
                    } else {
                        texts[index].transform.DOScale(1f, 0.2f).SetEase(Ease.Linear);
                    }
                }
            }
        }

        if (_pageIndex == 1) {
            topLine.color = Color.white;
            bottomLine.color = Color.white;
            paw.DOFade(1, 0.25f).SetEase(Ease.OutCubic);
            mewGameNotifCanvasGroup.DOFade(0, 0.25f).SetEase(Ease.InCubic);
            for (int index = 0; index < texts.Count; index++) {
                texts[index].transform.DOKill();
                texts[index].transform.DOScale(1, 0.2f).SetEase(Ease.Linear);
            }
            for (int index = 0; index < mewGameTexts.Count; index++) {
                // Same rule as the normal page, but it checks for a mew save instead.
                if (mewGameTexts[index] == mewGameTexts[1] && !Game.instance.saveManager.HasSavedMewGame()) {
                    mewGameTexts[index].color = Color.gray;
                } else {
                    mewGameTexts[index].color = Color.white;
                    if (index == _selectionIndex) {
                        mewGameTexts[index].color = Game.instance.staticGameData.values.typography.goldTextColor;
                        mewGameTexts[index].transform.DOScale(1.25f, 0.2f).SetEase(Ease.OutExpo);
                    } else {
                        mewGameTexts[index].transform.DOScale(1, 0.2f).SetEase(Ease.Linear);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing once subs has been disposed or when nothing is highlighted. Index 2 raises
    /// OnSettingsSelect on both pages.
    /// </summary>
    private void Select()
    {
        if (subs.IsDisposed) {
            return;
        }
        if (_selectionIndex < 0) {
            return;
        }
        if (_pageIndex == 0) {
            switch (_selectionIndex) {
            case 0:
                if (OnNormalNewGameSelect != null) {
                    OnNormalNewGameSelect();
                }
                break;
            case 1:
                if (OnNormalContinueSelect != null) {
                    OnNormalContinueSelect();
                }
                break;
            case 2:
                if (OnSettingsSelect != null) {
                    OnSettingsSelect();
                }
                break;
            }
        }
        if (_pageIndex == 1) {
            switch (_selectionIndex) {
            case 0:
                if (OnMewNewGameSelect != null) {
                    OnMewNewGameSelect();
                }
                break;
            case 1:
                if (OnMewContinueSelect != null) {
                    OnMewContinueSelect();
                }
                break;
            case 2:
                if (OnSettingsSelect != null) {
                    OnSettingsSelect();
                }
                break;
            }
        }
    }

    /// <summary>
    /// The parameter shadows the field of the same name, so this works on whichever list is passed.
    /// Each item's index goes in as subscription state, so every handler reports its own item. A
    /// click calls Select, which acts on the index that hovering has already set.
    /// </summary>
    private void SetupPointerEvents(List<TextMeshProUGUI> texts)
    {
        for (int index = 0; index < texts.Count; index++) {
            TextMeshProUGUI text = texts[index];
                text.OnPointerEnterAsObservable().SubscribeWithState(index, (e, idx) => {
                    UpdateSelection(idx);
                }).AddTo(subs);
                text.OnPointerExitAsObservable().SubscribeWithState(index, (e, idx) => {
                    UpdateSelection(-1);
                }).AddTo(subs);
                // The item shrinks to 0.9 while pressed and is restored to full size on release.
                // Its highlight scale comes back on the next UpdateMenu.
                text.OnPointerDownAsObservable().SubscribeWithState2(index, text, (e, idx, txt) => {
                    txt.transform.localScale = new Vector3(0.9f, 0.9f, 1);
                }).AddTo(subs);
                text.OnPointerUpAsObservable().SubscribeWithState2(index, text, (e, idx, txt) => {
                    txt.transform.localScale = Vector3.one;
                }).AddTo(subs);
                text.OnPointerClickAsObservable().Subscribe(e => {
                    Select();
                }).AddTo(subs);
        }
    }

    /// <summary>
    /// The controller-based start value of i is replaced in both the UI_LEFT and UI_RIGHT cases
    /// before it is read.
    /// </summary>
    public void HandlePlayerAction(PlayerAction a)
    {
        int i = Game.instance.input.HasController.Value ? 0 : -1;
        switch (a.type) {
        case PlayerAction.ActionType.UI_PAGE_LEFT:
            if (Game.instance.gameData.mew.isUnlocked.Value) {
                // 1 - _pageIndex swaps between 0 and 1. With only two pages, left and right both
                // just flip the page and differ only in scroll direction.
                _pageIndex = 1 - _pageIndex;
                // A selection resting on continue moves to new game when the page changes and the
                // page entered, either one, has no save to continue, as in the right-page case.
                if (_selectionIndex == 1 && (_pageIndex == 0 && !Game.instance.saveManager.HasSavedGame()
                                            || _pageIndex == 1 && !Game.instance.saveManager.HasSavedMewGame())) {
                    _selectionIndex = 0;
                }
                ScrollLeft();
                UpdateSelection(_selectionIndex);
                Game.instance.audioManager.PlayButtonPress(false);
            }
            break;
        // Moves one item left and skips a disabled continue: from 2 with no save, i becomes 1 and
        // then 0. From 0, i is -1, so the selection wraps to 2 and a page-left is published. With
        // selection -1, i is -2 and nothing happens.
        case PlayerAction.ActionType.UI_LEFT:
            i = _selectionIndex - 1;
            if (i == 1) {
                if (_pageIndex == 0 && !Game.instance.saveManager.HasSavedGame()
                                    || _pageIndex == 1 && !Game.instance.saveManager.HasSavedMewGame()) {
                    i = 0;
                }
            }
            if (i == -1) {
                i = 2;
                UpdateSelection(i);
                // If mew is locked, the published page action changes nothing, so the wrap stays
                // on the same page. For example, page 0 with selection 0 moves to settings at 2.
                Game.gameStream.Publish(new PlayerAction {type = PlayerAction.ActionType.UI_PAGE_LEFT});
            } else if (i >= 0) {
                UpdateSelection(i);
                Game.instance.audioManager.PlayButtonPress(false);
            }
            break;
        case PlayerAction.ActionType.UI_PAGE_RIGHT:
            if (Game.instance.gameData.mew.isUnlocked.Value) {
                _pageIndex = 1 - _pageIndex;
                if (_selectionIndex == 1 && (_pageIndex == 0 && !Game.instance.saveManager.HasSavedGame()
                                            || _pageIndex == 1 && !Game.instance.saveManager.HasSavedMewGame())) {
                    _selectionIndex = 0;
                }
                ScrollRight();
                UpdateSelection(_selectionIndex);
                Game.instance.audioManager.PlayButtonPress(false);
            }
            break;
        // Mirrors UI_LEFT. From 0 with no save, i goes 1 → 2. From 2, i is 3, which wraps to 0 and
        // publishes page-right. From -1, i is 0, which selects new game.
        case PlayerAction.ActionType.UI_RIGHT:
            i = _selectionIndex + 1;
            if (i == 1) {
                if (_pageIndex == 0 && !Game.instance.saveManager.HasSavedGame()
                                    || _pageIndex == 1 && !Game.instance.saveManager.HasSavedMewGame()) {
                    i = 2;
                }
            }
            if (i == 3) {
                i = 0;
                UpdateSelection(i);
                Game.gameStream.Publish(new PlayerAction {type = PlayerAction.ActionType.UI_PAGE_RIGHT});
            } else if (i < 3) {
                UpdateSelection(i);
                Game.instance.audioManager.PlayButtonPress(false);
            }
            break;
        case PlayerAction.ActionType.UI_NEXT:
            Select();
            break;
        }
    }

    /// <summary>
    /// _pageIndex has already been flipped. The content is snapped to x -850, the page being
    /// entered is placed at -870 and the page being left at 0. Tweening to 20 covers 870 units,
    /// matching the page offset, and brings the entered page in from the left.
    /// </summary>
    private void ScrollLeft()
    {
        scrollRectContentTransform.anchoredPosition = new Vector2(-850f, 0);
        if (_pageIndex == 0) {
            normalRectTransform.anchoredPosition = new Vector2(-870, 0);
            mewRectTransform.anchoredPosition = new Vector2(0, 0);
        }
        if (_pageIndex == 1) {
            normalRectTransform.anchoredPosition = new Vector2(0, 0);
            mewRectTransform.anchoredPosition = new Vector2(-870, 0);
        }
        // Killing any earlier slide means rapid flips restart from the snapped position. A killed
        // tween does not run its OnComplete, so OnMenuChange fires only for the slide that
        // finishes.
        scrollRectContentTransform.DOKill();
        scrollRectContentTransform.DOLocalMoveX(20f, 0.25f).OnComplete(() => {
            if (OnMenuChange != null) {
                OnMenuChange();
            }
        });
    }

    /// <summary>
    /// Mirror of ScrollLeft: the entered page sits at +870, and the tween to -1720 is a leftward
    /// travel of 870 units.
    /// </summary>
    private void ScrollRight()
    {
        scrollRectContentTransform.anchoredPosition = new Vector2(-850f, 0);
        if (_pageIndex == 0) {
            normalRectTransform.anchoredPosition = new Vector2(870, 0);
            mewRectTransform.anchoredPosition = new Vector2(0, 0);
        }
        if (_pageIndex == 1) {
            normalRectTransform.anchoredPosition = new Vector2(0, 0);
            mewRectTransform.anchoredPosition = new Vector2(870, 0);
        }
        scrollRectContentTransform.DOKill();
        scrollRectContentTransform.DOLocalMoveX(-1720f, 0.25f).OnComplete(() => {
            if (OnMenuChange != null) {
                OnMenuChange();
            }
        });
    }

    /// <summary>
    /// Publishes an action instead of scrolling directly, so the press is handled like a
    /// controller's UI_PAGE_LEFT, including the mew-unlocked check.
    /// </summary>
    private void LeftArrow_OnButtonPress()
    {
        Game.gameStream.Publish(new PlayerAction {type = PlayerAction.ActionType.UI_PAGE_LEFT});
    }

    private void RightArrow_OnButtonPress()
    {
        Game.gameStream.Publish(new PlayerAction {type = PlayerAction.ActionType.UI_PAGE_RIGHT});
    }

    /// <summary>
    /// Places the pages without animation: the current page at 0 and the other at 870. Paw and
    /// notification alpha are set instantly instead of faded, then the menu is repainted. The
    /// selection index is left unchanged and no sound plays.
    /// </summary>
    public void SetPageIndex(int index)
    {
        _pageIndex = index;
        scrollRectContentTransform.anchoredPosition = new Vector2(-850f, 0);
        if (_pageIndex == 0) {
            normalRectTransform.anchoredPosition = new Vector2(0, 0);
            mewRectTransform.anchoredPosition = new Vector2(870, 0);
            paw.SetAlpha(0);
            mewGameNotifCanvasGroup.alpha = 1;
        }
        if (_pageIndex == 1) {
            normalRectTransform.anchoredPosition = new Vector2(870, 0);
            mewRectTransform.anchoredPosition = new Vector2(0, 0);
            paw.SetAlpha(1);
            mewGameNotifCanvasGroup.alpha = 0;
        }
        UpdateMenu();
    }

}
