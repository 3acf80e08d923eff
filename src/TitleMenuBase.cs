using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Parts of the title menu: the normal page (new game, continue, settings) and the bonus page in
/// the same order, the page arrows and the bonus-mode notice.
/// </summary>
public class TitleMenuBase : MonoBehaviour
{
    [SerializeField] protected List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
    [SerializeField] protected List<TextMeshProUGUI> mewGameTexts = new List<TextMeshProUGUI>();
    // Divider put between two entries (has an Image)
    [SerializeField] protected GameObject HGroupDividerPrefab;

    [SerializeField] protected RectTransform normalRectTransform;
    [SerializeField] protected RectTransform mewRectTransform;
    [SerializeField] protected RectTransform scrollRectContentTransform;

    [SerializeField] protected IconButton leftArrow;
    [SerializeField] protected IconButton rightArrow;
    [SerializeField] protected GamepadButton leftButtonHint;
    [SerializeField] protected GamepadButton rightButtonHint;

    [SerializeField] protected Image mewGameNotif;
    [SerializeField] protected CanvasGroup mewGameNotifCanvasGroup;

    [SerializeField] protected Graphic topLine;
    [SerializeField] protected Graphic bottomLine;
    [SerializeField] protected Image paw;

    protected CompositeDisposable subs = new CompositeDisposable();

    // 0 normal page, 1 bonus page
    protected int _pageIndex;

    protected virtual void OnDestroy()
    {
        subs.Dispose();
    }
}
