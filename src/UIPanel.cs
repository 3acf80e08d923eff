/*
 * Fades a panel's CanvasGroup in on Show and out on Hide, and deactivates the object after the
 * fade-out. Both tweens use unscaled time, so they still run when the time scale is zero.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UIPanel : MonoBehaviour {
    [SerializeField]
    protected CanvasGroup cg;

    protected virtual void Awake() {
        if (cg != null) {
            cg.alpha = 0;
        }
    }

    public void Show() {
        gameObject.SetActive(true);

        if (cg != null) {
            // Killing the running tween first stops a pending Hide's OnComplete from deactivating
            // a panel that was just shown.
            cg.DOKill();
            cg.DOFade(1, 0.35f)
                .OnStart(() => {
                    cg.interactable = true;
                    cg.blocksRaycasts = true;
                })
                .SetUpdate(true);
        }
    }

    public void Hide() {
        if (cg != null) {
            cg.DOKill();
            cg.DOFade(0, 0.25f)
                .OnStart(() => {
                    cg.interactable = false;
                    cg.blocksRaycasts = false;
                }).OnComplete(() => {
                    gameObject.SetActive(false);
                    cg.alpha = 0;
                })
                .SetUpdate(true);
        }
    }
}
