/*
 * Drives the look of one inventory tab button: setting selected stores the flag, recolors the
 * button and fades its CanvasGroup. Pointer enter tints the button as highlighted, exit restores
 * the selected or unselected look, and press shrinks it to 90 percent until release.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class InventoryTabWidget : MonoBehaviour
{
    private CanvasGroup cg;
    private Button button;

    private bool _selected = false;
    public bool selected
    {
        get => _selected;
        set
        { 
            _selected = value;
            SetState(_selected);
        }
    }

    /// <summary>
    /// Needs a CanvasGroup and a Button on the same object; both are fetched here before Start
    /// subscribes to their pointer events.
    /// </summary>
    protected virtual void Awake()
    {
        cg = GetComponent<CanvasGroup>();
        button = GetComponent<Button>();
        button.image.material = Game.instance.staticGameData.values.materials.enemyBodySpriteMaterial;
    }

    protected virtual void Start()
    {
        button.OnPointerEnterAsObservable()
            .Subscribe(e => {
                button.image.color = Game.instance.staticGameData.values.tints.buttonHighlightTint;
            }).AddTo(this);

        button.OnPointerExitAsObservable()
            .Subscribe(e => {
                SetState(selected);
            }).AddTo(this);

        button.OnPointerDownAsObservable()
            .Subscribe(e => {
                button.gameObject.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
            }).AddTo(this);

        button.OnPointerUpAsObservable()
            .Subscribe(e => {
                button.gameObject.transform.localScale = Vector3.one;
            }).AddTo(this);
    }

    private void SetState(bool selected)
    {
        button.image.color = _selected ? Game.instance.staticGameData.values.tints.tabSelectedTint : Color.black;
        // Unselected tabs are drawn black at 55 percent opacity; selected ones use the selected
        // tint at full opacity.
        cg.alpha = selected ? 1f : 0.55f;
    }
}
