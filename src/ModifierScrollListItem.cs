/*
 * Shows one modifier row, with icon, name, description and checkbox, and reports pointer enter,
 * exit and click and checkbox changes through C# events that pass the row itself. The owner wires
 * those events and calls SetData to bind the row to a modifier. While the panel image is pressed
 * its alpha is 1, and it drops to 0 on release.
 */
using System;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class ModifierScrollListItem : MonoBehaviour
{
    private RectTransform cachedTransform;

    [SerializeField]
    private Image panel;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private TextMeshProUGUI nameText;

    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [SerializeField]
    private Toggle checkbox;

    [SerializeField]
    private GamepadButton hint;

    public event Action<ModifierScrollListItem> OnMouseOver;
    public event Action<ModifierScrollListItem> OnMouseOut;
    public event Action<ModifierScrollListItem> OnMouseClick;
    public event Action<ModifierScrollListItem> OnCheckboxValueChanged;

    /// <summary>
    /// Set only by SetData; the list reads it back to learn which bit the row toggles.
    /// </summary>
    public MewGameModifiers modifier { get; private set; }

    private void Awake()
    {
        // Cached for GetSizeDelta, whose height the list sums for its scroll math.
        cachedTransform = GetComponent<RectTransform>();
    }

    void Start ()
    {
        panel.OnPointerEnterAsObservable().Subscribe(e => OnMouseOver?.Invoke(this));
        panel.OnPointerExitAsObservable().Subscribe(e => OnMouseOut?.Invoke(this));

        panel.OnPointerClickAsObservable()
             .Subscribe(e =>
             {
                 if (OnMouseClick != null)
                     OnMouseClick(this);
             });

        panel.OnPointerDownAsObservable()
             .Subscribe(e => 
             {
                 panel.SetAlpha(1f);
             });

        panel.OnPointerUpAsObservable()
             .Subscribe(e =>
             {
                 panel.SetAlpha(0f);
             });

        checkbox.OnValueChangedAsObservable()
                .Subscribe(v => 
                {
                    OnCheckboxValueChanged?.Invoke(this);
                });
	}

    /// <summary>
    /// Text and fonts are reread for the current language on every call, and the checkbox is forced
    /// off.
    /// </summary>
    public void SetData(MewGameModifiers mod)
    {
        modifier = mod;
        icon.sprite = MewGameManager.Instance.GetModifierIcon(mod);
        nameText.text = MewGameManager.Instance.GetModifierName(mod);
        descriptionText.text = MewGameManager.Instance.GetModifierDesc(mod);

        nameText.font = LocalizationManager.instance.GetPrimaryFont(LocalizationManager.instance.currentLanguage);
        descriptionText.font = LocalizationManager.instance.GetPrimaryFont(LocalizationManager.instance.currentLanguage);

        checkbox.isOn = false;
    }

    public void SetSelected(bool selected)
    {
    }

    public void ToggleCheckbox()
    {
        // Setting isOn raises the toggle's value-changed event, so OnCheckboxValueChanged fires as
        // well.
        checkbox.isOn = !checkbox.isOn;
    }

    public bool IsChecked()
    {
        return checkbox.isOn;
    }

    public Vector2 GetSizeDelta()
    {
        // sizeDelta matches the row's real size only when its anchors do not stretch.
        return cachedTransform.sizeDelta;
    }
}
