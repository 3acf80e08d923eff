// Stand-in for DOTween (tweening library): tweens, sequences, eases and settings, advanced by the engine's frames
// (UpdateHooks, or FixedHooks for UpdateType.Fixed) on scaled or unscaled time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Core.Easing
{
    // Penner's easing curves; p runs from 0 to 1.
    public static class EaseManager
    {
        const float C1 = 1.70158f, C3 = C1 + 1f;

        public static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InCubic: return p * p * p;
                case Ease.OutCubic: { float q = 1 - p; return 1 - q * q * q; }
                case Ease.InOutCubic: return p < 0.5f ? 4 * p * p * p : 1 - (float)Math.Pow(-2 * p + 2, 3) / 2;
                case Ease.InExpo: return p <= 0 ? 0 : (float)Math.Pow(2, 10 * p - 10);
                case Ease.OutExpo: return p >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * p);
                case Ease.InOutExpo:
                    if (p <= 0 || p >= 1) return p <= 0 ? 0 : 1;
                    return p < 0.5f ? (float)Math.Pow(2, 20 * p - 10) / 2 : (2 - (float)Math.Pow(2, -20 * p + 10)) / 2;
                case Ease.InBack: return C3 * p * p * p - C1 * p * p;
                case Ease.OutBack: { float q = p - 1; return 1 + C3 * q * q * q + C1 * q * q; }
                default: return p * (2 - p); // OutQuad
            }
        }
    }
}

namespace DG.Tweening
{
    using DG.Tweening.Core;
    using DG.Tweening.Core.Easing;

    public delegate void TweenCallback();

    /// <summary>
    /// DOTween's Ease enum has many more curves, such as sine, quad, quart, elastic and bounce.
    /// This stub has only these ten, and any other value evaluates as OutQuad.
    /// </summary>
    public enum Ease { Linear, OutQuad, InCubic, OutCubic, InOutCubic, InExpo, OutExpo, InOutExpo, InBack, OutBack }

    /// <summary>
    /// DOTween also has LoopType.Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// DOTween also has UpdateType.Late and UpdateType.Manual, which this stub lacks.
    /// </summary>
    public enum UpdateType { Normal, Fixed }

    public abstract class Tween
    {
        internal object target;
        internal float duration;                 // one loop
        internal float delay, delayDone;
        internal int loops = 1;                  // -1: infinite
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isRelative, unscaled, isFixed;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;
        internal bool started, completed, killed, inSequence;
        internal int createdFrame;
        float elapsed;

        internal abstract void Startup();                 // reads start values
        internal abstract void Goto(float time);          // applies the state at this time within one loop

        internal void Begin()
        {
            started = true;
            Startup();
            onStart?.Invoke();
        }

        internal void Update(float dt)
        {
            if (!started)
            {
                delayDone += dt;
                if (delayDone < delay) return;
                dt = delayDone - delay;
                Begin();
                if (killed) return;
            }
            float total = loops < 0 ? float.PositiveInfinity : duration * loops;
            elapsed = Math.Min(elapsed + dt, total);
            int loop = duration <= 0 ? 0 : Math.Min((int)(elapsed / duration), loops < 0 ? int.MaxValue : loops - 1);
            float t = elapsed - loop * duration;
            Goto(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - t : t);
            if (killed) return;
            onUpdate?.Invoke();
            if (killed || elapsed < total) return;
            onComplete?.Invoke();
            DoKill();
        }

        internal void DoKill()
        {
            if (killed) return;
            killed = true;
            onKill?.Invoke();
        }

        // Position inside a sequence (time from 0 to duration).
        internal void SequencedGoto(float time)
        {
            if (!started) Begin();
            Goto(time);
            onUpdate?.Invoke();
            if (!completed && time >= duration) { completed = true; onComplete?.Invoke(); }
        }
    }

    public class Tweener : Tween
    {
        internal Func<Action<float>> setup;   // reads the start values, returns the applier of an eased position
        Action<float> apply;

        internal override void Startup() => apply = setup();

        internal override void Goto(float time)
        {
            if (apply == null) Startup();
            apply(EaseManager.Evaluate(ease, duration > 0 ? Math.Min(Math.Max(time / duration, 0), 1) : 1));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; }

        readonly List<Item> items = new List<Item>();
        float lastStart, cur = -1;

        internal Sequence() { }

        /// <summary>
        /// DOTween exposes Insert publicly on a Sequence; here it is private, so tweens can only be
        /// added through Append and Join.
        /// </summary>
        Sequence Insert(float at, Tween t)
        {
            t.inSequence = true;
            if (target == null) target = t.target;
            lastStart = at;
            items.Add(new Item { at = at + t.delay, tween = t });
            duration = Math.Max(duration, at + t.delay + t.duration);
            return this;
        }

        public Sequence Append(Tween t) => Insert(duration, t);
        /// <summary>
        /// DOTween joins at the position of the last tween, callback or interval added. This stub
        /// joins at the last tween's position only, so a Join after AppendCallback or
        /// AppendInterval starts alongside the earlier tween.
        /// </summary>
        public Sequence Join(Tween t) => Insert(lastStart, t);

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            items.Add(new Item { at = duration, callback = callback });
            return this;
        }

        internal override void Startup() { }

        // Callbacks run when the time passes them; nested tweens take their local time.
        internal override void Goto(float time)
        {
            // The time given here is never eased, so SetEase has no effect on a Sequence in this
            // stub. DOTween eases a Sequence's whole timeline.
            for (int n = 0; n < items.Count && !killed; n++)
            {
                var it = items[n];
                if (it.callback != null) { if (cur < it.at && time >= it.at) it.callback(); }
                else if (time >= it.at && cur < it.at + it.tween.duration)
                    it.tween.SequencedGoto(Math.Min(time - it.at, it.tween.duration));
            }
            cur = time;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static readonly Action normalTick = () => Tick(false), fixedTick = () => Tick(true);
        static int generation = -1;

        // Tweens live in the current engine world: a StandIn.Engine.Reset drops them (and re-adds the hooks).
        static void Ensure()
        {
            if (generation != StandIn.Engine.Generation) { tweens.Clear(); generation = StandIn.Engine.Generation; }
            if (!StandIn.Engine.UpdateHooks.Contains(normalTick)) StandIn.Engine.UpdateHooks.Add(normalTick);
            if (!StandIn.Engine.FixedHooks.Contains(fixedTick)) StandIn.Engine.FixedHooks.Add(fixedTick);
        }

        internal static T Add<T>(T t) where T : Tween
        {
            Ensure();
            t.createdFrame = Time.frameCount;
            tweens.Add(t);
            return t;
        }

        // Tweens start on the engine step after the one that created them. A tween whose target object was
        // destroyed is dropped silently.
        static void Tick(bool fixedStep)
        {
            foreach (var t in tweens.ToArray())
            {
                if (t.killed || t.inSequence || t.isFixed != fixedStep || t.createdFrame >= Time.frameCount) continue;
                if (t.target is UnityEngine.Object o && !o) t.killed = true;
                else t.Update(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            }
            tweens.RemoveAll(t => t.killed || t.inSequence);
        }

        internal static int Kill(object target)
        {
            Ensure();
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (t.killed || t.inSequence || !Equals(t.target, target)) continue;
                t.DoKill();
                n++;
            }
            return n;
        }

        internal static Tweener Make<T>(object target, float duration, Func<T> get, Action<T> set, T end, Func<T, T, float, T> lerp)
        {
            var t = new Tweener { target = target, duration = duration };
            t.setup = () =>
            {
                T a = get();
                return p => set(lerp(a, end, p));
            };
            return Add(t);
        }

        // Moves by increments, so several blendable tweens on one value add up.
        internal static Tweener Blend<T>(object target, float duration, Func<T> get, Action<T> set, Func<T, T> delta, Func<T, T, float, T> addScaled)
        {
            var t = new Tweener { target = target, duration = duration };
            t.setup = () =>
            {
                T d = delta(get());
                float last = 0;
                return p => { set(addScaled(get(), d, p - last)); last = p; };
            };
            return Add(t);
        }

        internal static float Lerp(float a, float b, float p) => a + (b - a) * p;
        internal static Vector2 Lerp(Vector2 a, Vector2 b, float p) => new Vector2(Lerp(a.x, b.x, p), Lerp(a.y, b.y, p));
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float p) => new Vector3(Lerp(a.x, b.x, p), Lerp(a.y, b.y, p), Lerp(a.z, b.z, p));
        internal static Color Lerp(Color a, Color b, float p) => new Color(Lerp(a.r, b.r, p), Lerp(a.g, b.g, p), Lerp(a.b, b.b, p), Lerp(a.a, b.a, p));

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Make(null, duration, () => getter(), v => setter(v), endValue, Lerp);

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Make(null, duration, () => getter(), v => setter(v), endValue, Lerp);

        // A virtual tween: calls setter with values from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
            => Make(null, duration, () => startValue, v => setter(v), endValue, Lerp);

        public static Sequence Sequence() => Add(new Sequence());
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t)
        {
            if (!t.inSequence) t.DoKill();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        /// <summary>
        /// DOTween's SetUpdate(UpdateType) also sets independent update, false by default. This
        /// stub changes only the fixed flag and keeps an earlier unscaled setting.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween { t.isFixed = updateType == UpdateType.Fixed; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        /// <summary>
        /// In this stub only the rotation shortcuts read isRelative; DOTween makes the end value of
        /// any tweener relative to its start.
        /// </summary>
        public static T SetRelative<T>(this T t) where T : Tween { t.isRelative = true; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        // Tweens play on their own; Play only returns the tween.
        public static T Play<T>(this T t) where T : Tween => t;
    }
}
