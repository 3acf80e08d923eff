/*
 * Shows an image with a caption in a message box that scales open and closed with DOTween, and
 * turns left clicks into UI_NEXT player actions only while the box is fully open. Show pops the
 * box in from zero scale and restarts the bouncing arrow, and isShowing becomes true only once
 * that scale finishes, so clicks during the open animation are ignored. Hide clears isShowing at
 * once and publishes MESSAGE_HIDDEN. SetData fills in the image and caption, fades them in and
 * publishes MESSAGE_SHOWN.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class GalleryPanel : MonoBehaviour
{
    public Image image;
    public TextMeshProUGUI caption;

    [SerializeField] private Image panel;
    [SerializeField] private Image arrow;
    [SerializeField] private RectTransform messageBoxTransform;

    private bool isShowing;
    private Tween tween;
    private Vector2 cachedArrowPosition;
    private Vector3 desiredScale = Vector3.one;

    private void Awake()
    {
        // Small devices get the box at 1.25x scale; Show scales to desiredScale, so this value
        // must be set before any Show.
        if (Game.instance.gameData.system.IsSmallDevice)
            desiredScale = new Vector3(1.25f, 1.25f, 1f);

        // Keeps the arrow's starting position so each Show can restart its bob from the same spot,
        // not from wherever a killed tween left it.
        cachedArrowPosition = arrow.rectTransform.anchoredPosition;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (!isShowing)
                return;

            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_NEXT });
        }
    }

    public void Show(Action onShow = null)
    {
        // Killing and repositioning first stops yoyo loops from stacking and the -15 move from
        // starting at a drifted point.
        arrow.rectTransform.DOKill();
        arrow.rectTransform.anchoredPosition = cachedArrowPosition;
        arrow.rectTransform.DOLocalMoveY(-15.0f, 0.2f)
            .SetLoops(-1, LoopType.Yoyo);

        messageBoxTransform.localScale = Vector3.zero;
        // Cancels a running Hide tween, so its onHide callback won't fire after this Show begins.
        messageBoxTransform.DOKill();
        messageBoxTransform.DOScale(desiredScale, Game.instance.staticGameData.values.panelSystem.messagePanelShowTime)
            .SetEase(Ease.OutBack)
            .OnComplete(() =>
            {
                if (onShow != null)
                    onShow();

                isShowing = true;
            });
    }

    public void Hide(Action onHide = null)
    {
        // Cleared before the close tween, so clicks during it publish nothing; MESSAGE_HIDDEN goes
        // out at once, not when the scale reaches zero.
        isShowing = false;

        messageBoxTransform.DOKill();
        messageBoxTransform.DOScale(Vector3.zero, Game.instance.staticGameData.values.panelSystem.messagePanelHideTime)
            .SetEase(Ease.InBack)
            .OnComplete(() =>
            {
                if (onHide != null)
                    onHide();
            });

        var stream = Game.gameStream;
        stream.Publish(new PanelSystemEvent { type = PanelSystemEvent.EventType.MESSAGE_HIDDEN });
    }

    /// <summary>
    /// Set Data to the messagePanel
    /// </summary>
    public void SetData(string image, string caption)
    {
        this.caption.font = LocalizationManager.instance.GetPrimaryFont(LocalizationManager.instance.currentLanguage);
        
        var sprite = SpriteLoader.Get("Sprites/ui", image);
        // Only a different sprite restarts the image fade; the caption below fades in on every
        // call.
        if (sprite != this.image.sprite) //avoids reseting when we don't need to
        {
            this.image.sprite = sprite;
            this.image.SetAlpha(0.0f);
            this.image.DOFade(1.0f, 0.5f);
        }

        // An empty or null caption hides its object.
        this.caption.gameObject.SetActive(!string.IsNullOrEmpty(caption));

        // Turns literal backslash-n sequences in the caption data into real line breaks; a null
        // caption stays null.
        this.caption.text = caption?.Replace("\\n", "\n");
        this.caption.alpha = 0.0f;
        this.caption.DOFade(1.0f, 0.5f);

        var stream = Game.gameStream;
        stream.Publish(new PanelSystemEvent { type = PanelSystemEvent.EventType.MESSAGE_SHOWN });
    }
}
