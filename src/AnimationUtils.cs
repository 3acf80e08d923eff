/*
 * Builds DOTween animations for UI text, and AnimateText is the only helper.
 */
using DG.Tweening;
using DG.Tweening.Core.Easing;
using UnityEngine;
using UnityEngine.UI;

public class AnimationUtils {

    public static void AnimateText<T>(ref TMPro.TextMeshProUGUI text, T value, float duration, float delay, Color fromColor, Color toColor) {
        text.color = fromColor;
        Sequence s = DOTween.Sequence();
        s.AppendInterval(delay);
        // After the delay, the scale-up to 1.5, the colour blend and the text change run together
        // for the duration, and then the scale returns to 1 in half that time. For example, a
        // delay of 0.1 and a duration of 0.4 give 0.1 + 0.4 + 0.2 = 0.7 seconds in total.
        s.Append(text.transform.DOScale(new Vector3(1.5f, 1.5f, 1.0f), duration).SetEase(Ease.InOutExpo));
        s.Join(text.DOBlendableColor(toColor, duration));
        s.Join(text.DOText(value.ToString(), duration));
        s.Append(text.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), duration * 0.5f).SetEase(Ease.Linear));
        s.Play();
    }

}
