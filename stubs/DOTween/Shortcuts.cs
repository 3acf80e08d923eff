// Stand-in for DOTween (tweening library): the shortcut extensions src uses (transforms, UI, sprites, materials and
// TextMesh Pro texts); each tween's target is its receiver, and start values are read when the tween starts.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // Kills the tweens whose target is this component (sequences take the target of their first tween).
        // src never asks to complete them first.
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target);

        // Tweens the alpha only; the colour's other channels stay free to change.
        static Tweener Make(object target, float duration, Func<Color> get, Action<Color> set, float endAlpha)
            => DOTween.Make(target, duration, () => get().a, a => { var c = get(); c.a = a; set(c); }, endAlpha, DOTween.Lerp);

        // ---------- Transform ----------

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Make(target, duration, () => target.localScale, v => target.localScale = v, endValue, DOTween.Lerp);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>
        /// Unlike DOTween, where these moves and DOAnchorPosY take an optional snapping argument,
        /// this stub offers no snapping and lets positions land on fractional values.
        /// </summary>
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
            => DOTween.Make(target, duration, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, DOTween.Lerp);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
            => DOTween.Make(target, duration, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, DOTween.Lerp);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
            => Rotate(target, duration, () => target.rotation, q => target.rotation = q, endValue);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
            => Rotate(target, duration, () => target.localRotation, q => target.localRotation = q, endValue);

        // Euler angles: the shortest way to an absolute end value, or by the given amount with SetRelative.
        static Tweener Rotate(Transform target, float duration, Func<Quaternion> get, Action<Quaternion> set, Vector3 endValue)
        {
            var t = new Tweener { target = target, duration = duration };
            t.setup = () =>
            {
                Vector3 a = get().eulerAngles;
                Vector3 d = t.isRelative ? endValue : new Vector3(Shortest(endValue.x - a.x), Shortest(endValue.y - a.y), Shortest(endValue.z - a.z));
                return p => set(Quaternion.Euler(a + d * p));
            };
            return DOTween.Add(t);
        }

        static float Shortest(float deg)
        {
            deg %= 360f;
            return deg > 180f ? deg - 360f : deg < -180f ? deg + 360f : deg;
        }

        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration)
            => DOTween.Blend(target, duration, () => target.position, v => target.position = v, _ => byValue, (v, d, p) => v + d * p);

        public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration)
            => DOTween.Blend(target, duration, () => target.localScale, v => target.localScale = v, _ => byValue, (v, d, p) => v + d * p);

        // The local position swings toward punch and back, 10 half-swings fading out, ending where it started.
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration)
            => Offset(target, duration, p => punch * ((1 - p) * (float)Math.Sin(p * 10 * Math.PI)));

        // A deterministic shake in the x/y plane: vibrato shakes a second through fixed directions, fading out,
        // ending where it started.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato)
        {
            int shakes = Math.Max(2, (int)Math.Round(vibrato * duration));
            Func<int, Vector3> point = k =>
            {
                if (k <= 0 || k >= shakes) return Vector3.zero;
                // DOTween chooses each shake direction at random within its randomness setting;
                // this stub steps through fixed directions instead, so every shake with the same
                // settings follows the same path.
                double angle = k * 2.399963; // golden angle: no two shakes in the same direction
                float fade = 1f - (float)k / shakes;
                return new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0) * (strength * fade);
            };
            return Offset(target, duration, p =>
            {
                float s = p * shakes;
                int k = Math.Min((int)s, shakes - 1);
                return DOTween.Lerp(point(k), point(k + 1), s - k);
            }).SetEase(Ease.Linear);
        }

        static Tweener Offset(Transform target, float duration, Func<float, Vector3> offset)
        {
            var t = new Tweener { target = target, duration = duration };
            t.setup = () =>
            {
                Vector3 start = target.localPosition;
                return p => target.localPosition = start + offset(p);
            };
            return DOTween.Add(t).SetEase(Ease.Linear);
        }

        // ---------- RectTransform ----------

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.Make(target, duration, () => target.sizeDelta,
                v => target.sizeDelta = snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v, endValue, DOTween.Lerp);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => DOTween.Make(target, duration, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, DOTween.Lerp);

        // ---------- fades ----------

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.Make(target, duration, () => target.alpha, a => target.alpha = a, endValue, DOTween.Lerp);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => Make(target, duration, () => target.color, c => target.color = c, endValue);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => Make(target, duration, () => target.color, c => target.color = c, endValue);

        public static Tweener DOFade(this Material target, float endValue, float duration)
            => Make(target, duration, () => target.color, c => target.color = c, endValue);

        // ---------- TextMesh Pro ----------

        public static Tweener DOColor(this TMP_Text target, Color endValue, float duration)
            => DOTween.Make(target, duration, () => target.color, c => target.color = c, endValue, DOTween.Lerp);

        public static Tweener DOBlendableColor(this TMP_Text target, Color endValue, float duration)
            => DOTween.Blend(target, duration, () => target.color, c => target.color = c,
                c => new Color(endValue.r - c.r, endValue.g - c.g, endValue.b - c.b, endValue.a - c.a),
                (c, d, p) => new Color(c.r + d.r * p, c.g + d.g * p, c.b + d.b * p, c.a + d.a * p));

        public static Tweener DOScale(this TMP_Text target, float endValue, float duration)
        {
            var tr = target.transform;
            return DOTween.Make(target, duration, () => tr.localScale, v => tr.localScale = v, new Vector3(endValue, endValue, endValue), DOTween.Lerp);
        }

        // Types the new text over the old one, character by character.
        public static Tweener DOText(this TMP_Text target, string endValue, float duration)
            => DOTween.Make(target, duration, () => target.text, s => target.text = s, endValue ?? "", (a, b, p) =>
            {
                if (p >= 1) return b;
                // DOTween by default reads rich-text tags while typing, so a tag never shows
                // half-typed; this stub counts tag characters like any others.
                int n = Math.Max(0, Math.Min(b.Length, (int)Math.Round(b.Length * p)));
                return b.Substring(0, n) + (a.Length > n ? a.Substring(n) : "");
            });
    }
}
