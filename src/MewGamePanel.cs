/*
 * Presents the mode's setup screen: a scrolling list with one checkable row per modifier bit, a
 * live reward preview, and start and close buttons. Checking a row flips the matching bit in a
 * local modifiers mask, and every change reruns UpdateReward, which asks MewGameManager for the
 * reward and the count of enabled modifiers. The start button first opens a confirmation dialog on
 * the title script, and only after confirmation does StartGame pass the mask to
 * MewGameManager.StartMewGame and begin the game. Show clears the mask and every checkbox each
 * time the panel opens.
 */
using TMPro;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class MewGamePanel : UIPanel
{
    [SerializeField]
    private RectTransform scaleTransform;

    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private Transform contentTransform;

    [SerializeField]
    private GameObject modifierListItemPrefab;

    [SerializeField]
    private Button startButton;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Image rewardIcon;

    [SerializeField]
    private TextMeshProUGUI rewardName;

    [SerializeField]
    private Title titleScript;

    [SerializeField]
    private TextMeshProUGUI modCountRewardLabel;


    /// <summary>
    /// Rows are kept in bit order, so index i holds flag 1 &lt;&lt; i; vIndex is the index of the
    /// highlighted row, or -1 for none.
    /// </summary>
    private List<ModifierScrollListItem> listItems = new List<ModifierScrollListItem>();
    private int vIndex = -1;
    private bool started;
    private bool pendingConfirmation;

    private MewGameModifiers modifiers;

    void Start()
    {
        // instantiate our modifier items
        int n = (int)Mathf.Log(31, 2);
        // As in MewGameManager, (int)log2(31) is 4, so five rows are created for flags 1 << 0 to 1
        // << 4, in that order.
        for (int i=0; i<=n; ++i)
        {
            ModifierScrollListItem item = Instantiate(modifierListItemPrefab, contentTransform).GetComponent<ModifierScrollListItem>();

            item.OnMouseOver += ListItem_OnMouseOver;
            item.OnMouseOut += ListItem_OnMouseOut;
            item.OnMouseClick += ListItem_OnMouseClick;

            MewGameModifiers mod = (MewGameModifiers)(1 << i);
            item.SetData(mod);

            listItems.Add(item);
        }

        // start button
        startButton.OnClickAsObservable()
            .Subscribe(e =>
            {
                ShowStartGameConfirmation();
                Game.instance.audioManager.PlayButtonPress();
            })
            .AddTo(this);

        // close
        closeButton.OnClickAsObservable()
            .Subscribe(e => 
            {
                Hide();
                Game.instance.audioManager.PlayButtonPress();
            })
            .AddTo(this);

        // Small devices skip this; elsewhere the scaled content and the close button are both
        // multiplied by uiScale.
        if (!Game.instance.gameData.system.IsSmallDevice)
        {
            // handle UI scale
            scaleTransform.localScale *= Game.instance.uiScale;
            closeButton.transform.localScale *= Game.instance.uiScale;
        }
    }

    private void ListItem_OnMouseOver(ModifierScrollListItem obj)
    {
        // Hover is ignored while a controller is connected and the cursor is hidden, so pointer
        // events cannot move or clear the highlight then; clicks are not filtered this way.
        if (Game.instance.input.HasController.Value && !Cursor.visible)
            return;

        vIndex = listItems.IndexOf(obj);

        UpdateSelection();

        Game.instance.audioManager.PlayButtonSelect();
    }

    private void ListItem_OnMouseOut(ModifierScrollListItem obj)
    {
        if (Game.instance.input.HasController.Value && !Cursor.visible)
            return;

        // Leaving a row clears the highlight entirely and does not restore an earlier one.
        vIndex = -1;

        UpdateSelection();

        Game.instance.audioManager.PlayButtonSelect();
    }

    private void ListItem_OnMouseClick(ModifierScrollListItem obj)
    {
        vIndex = listItems.IndexOf(obj);

        // update selection
        UpdateSelection();

        Game.instance.audioManager.PlayButtonPress();

        // toggle checkbox
        ToggleListItem(obj);
    }

    private void UpdateSelection(bool scroll=false)
    {
        // Highlight goes by index: only the row at vIndex is selected, and vIndex -1 unselects
        // every row and skips the scroll math.
        int n = listItems.Count;

        // update list items
        for (int i = 0; i < n; ++i)
        {
            listItems[i].SetSelected(i == vIndex);
        }

        // scroll
        if (vIndex == -1)
            return;

        // use height of rect and not sizedelta because
        // sizedelta returns negative height on mobile for some reason
        float listHeight = scrollRect.viewport.rect.height - scrollRect.viewport.sizeDelta.y;

        float listItemTotalHeight = 0;
        Vector2 contentAnchorPos = scrollRect.content.anchoredPosition;

        float selectedItemHeight = 0;
        float selectedItemY = 0;
        // Summing the row heights in order gives the selected row's top as an offset from the
        // content top: with rows of 100, vIndex 3 starts at 300.
        for (int i = 0; i < n; ++i)
        {
            float itemHeight = listItems[i].GetSizeDelta().y;

            // find the Y coordinate for the selected item
            if (i < vIndex)
                selectedItemY += itemHeight;

            // found selected item, get it's height
            if (i == vIndex)
                selectedItemHeight = itemHeight;

            listItemTotalHeight += itemHeight;
        }

        // move scroll
        if (scroll)
        {
            // content.anchoredPosition.y is the scroll offset. Example: rows of 100, visible
            // height 250, offset 0, vIndex 3: the top at 300 lies below the offset and the bottom
            // at 400 lies past 0 + 250, so the offset becomes 300 + 100 - 250 = 150 and the row
            // sits at the bottom edge.
            if (selectedItemY <= contentAnchorPos.y)
            {
                // selected item is outside top of list, scroll to top of selected item
                scrollRect.content.anchoredPosition = new Vector2(contentAnchorPos.x, selectedItemY);
            }
            else
            {
                if (selectedItemY + selectedItemHeight <= contentAnchorPos.y + listHeight)
                {
                    // bottom of selected item is still within the list
                    // no scrolling necessary
                    return;
                }
                else
                {
                    if (selectedItemY + selectedItemHeight > listHeight)
                    {
                        // selected item is outside bottom of list, scroll to bottom of selected item
                        scrollRect.content.anchoredPosition = new Vector2(contentAnchorPos.x, selectedItemY + selectedItemHeight - listHeight);
                    }
                }
            }
        }
    }

    private void UpdateReward()
    {
        // An empty mask, or any mask with FurryArmored, clears the icon and shows the no-rewards
        // text; otherwise GetReward fills the icon and name through its ref parameters.
        if (modifiers == MewGameModifiers.None || MewGameManager.Instance.IsModifierEnabled(modifiers, MewGameModifiers.FurryArmored))
        {
            rewardIcon.sprite = null;
            rewardName.text = LocalizationManager.instance.GetString(StringKey.MEW_NO_REWARDS);

        }
        else
        {
            Sprite sprite = null;
            string name = null;

            MewGameManager.Instance.GetReward(modifiers, ref sprite, ref name);

            rewardIcon.sprite = sprite;
            rewardName.text = name;
        }

        // This counts every enabled bit, FurryArmored included, unlike the reward tier.
        int count = MewGameManager.Instance.GetNumberOfEnabledModifiers(modifiers);

        // out fonts don't support supperscript :(
        modCountRewardLabel.font = LocalizationManager.instance.GetPrimaryFont(LocalizationManager.instance.currentLanguage);
        // For these five languages the count is wrapped in a TextMeshPro size tag, and other
        // languages get plain text; either way the label reads the title, an x, then the count.
        if (LocalizationManager.instance.currentLanguage == LanguageCode.English || 
            LocalizationManager.instance.currentLanguage == LanguageCode.French || 
            LocalizationManager.instance.currentLanguage == LanguageCode.Italian || 
            LocalizationManager.instance.currentLanguage == LanguageCode.German || 
            LocalizationManager.instance.currentLanguage == LanguageCode.Spanish)
            modCountRewardLabel.text = string.Format("{0} x <size=60>{1}</size>", LocalizationManager.instance.GetString(StringKey.MEW_PANEL_TITLE), count);
        else
            modCountRewardLabel.text = string.Format("{0} x {1}", LocalizationManager.instance.GetString(StringKey.MEW_PANEL_TITLE), count);
    }

    private void ToggleListItem(ModifierScrollListItem item)
    {
        // The checkbox flips first and the mask then follows its new state, so the mask and the
        // checkboxes stay in step.
        item.ToggleCheckbox();

        // add / remove modifier
        if(item.IsChecked())
            modifiers |= item.modifier;
        else
            modifiers &= ~item.modifier;

        // update reward
        UpdateReward();
    }

    private void StartGame()
    {
        // Guards against starting a second run; started stays true for the rest of this panel's
        // life.
        if (started)
            return;

        started = true;

        MewGameManager.Instance.StartMewGame(modifiers);

        titleScript.StartGame(true);
    }

    // override show to reset modifiers
    public void Show()
    {
        // Reopening always starts from an empty mask; SetData also rereads the localized texts and
        // fonts and turns each checkbox off.
        modifiers = MewGameModifiers.None;

        // reset scroll items
        int n = listItems.Count;
        for(int i=0; i<n; ++i)
        {
            var item = listItems[i];
            item.SetData(item.modifier);

            if(item.IsChecked())
                item.ToggleCheckbox();
        }

        base.Show();

        // Runs after the base Show, so the preview reflects the cleared mask.
        UpdateReward();
    }

    public new void Hide()
    {
        base.Hide();
    }

    private void ShowStartGameConfirmation()
    {
        // Only one dialog at a time: cancelling clears pendingConfirmation, while confirming
        // leaves it set and StartGame's own guard takes over. The mask is passed as it stands when
        // the dialog opens.
        if (pendingConfirmation)
            return;

        pendingConfirmation = true;
        titleScript.ShowMewConfirmationPanel(LocalizationManager.instance.GetString(StringKey.MEW_TITLE), modifiers, 
            LocalizationManager.instance.GetString(StringKey.GNR_CONFIRMATION),
            () => { StartGame(); }, 
            () => { pendingConfirmation = false; Game.instance.audioManager.PlayButtonPress(); });
    }
}
