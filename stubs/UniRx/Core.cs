// Stand-in for UniRx (reactive extensions for Unity): Unit, Subject, disposables, and the main-thread schedulers,
// whose clocks run on the engine's frames (scaled or unscaled time).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// This stub's Subject has no OnError and is not disposable, unlike UniRx's Subject, which
    /// implements ISubject&lt;T&gt; and IDisposable, so no error can be pushed through it.
    /// </summary>
    public class Subject<T> : IObservable<T>
    {
        sealed class Entry : IDisposable
        {
            public IObserver<T> observer;
            public Subject<T> owner;
            public void Dispose() { owner?.observers.Remove(this); owner = null; }
        }

        readonly List<Entry> observers = new List<Entry>();
        bool stopped;

        public void OnNext(T value)
        {
            if (stopped) return;
            foreach (var e in observers.ToArray())
                if (e.owner != null) e.observer.OnNext(value);
        }

        public void OnCompleted()
        {
            if (stopped) return;
            stopped = true;
            var all = observers.ToArray();
            observers.Clear();
            foreach (var e in all) if (e.owner != null) { e.owner = null; e.observer.OnCompleted(); }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (stopped) { observer.OnCompleted(); return Disposable.Empty; }
            var e = new Entry { observer = observer, owner = this };
            observers.Add(e);
            return e;
        }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new Anonymous(null);

        public static IDisposable Create(Action dispose) => new Anonymous(dispose);

        sealed class Anonymous : IDisposable
        {
            Action action;
            public Anonymous(Action action) { this.action = action; }
            public void Dispose() { var a = action; action = null; a?.Invoke(); }
        }
    }

    // Holds one disposable that may arrive after Dispose was called (then it is disposed at once).
    internal sealed class SingleDisposable : IDisposable
    {
        IDisposable inner;
        public bool IsDisposed { get; private set; }

        public void Set(IDisposable d)
        {
            if (IsDisposed) d?.Dispose();
            else { var old = inner; inner = d; old?.Dispose(); }
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            inner?.Dispose();
            inner = null;
        }
    }

    /// <summary>
    /// Only Add, Clear and Dispose exist here, while UniRx's CompositeDisposable is also an
    /// ICollection&lt;IDisposable&gt; with Remove, Contains and Count.
    /// </summary>
    public class CompositeDisposable : IDisposable
    {
        readonly List<IDisposable> items = new List<IDisposable>();

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// A null item is accepted here and only fails later, when Clear calls Dispose on it. UniRx
        /// instead throws ArgumentNullException in Add.
        /// </summary>
        public void Add(IDisposable item)
        {
            if (IsDisposed) item.Dispose();
            else items.Add(item);
        }

        // Disposes every item; the collection stays usable.
        public void Clear()
        {
            var all = items.ToArray();
            items.Clear();
            foreach (var d in all) d.Dispose();
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Clear();
        }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    // Stops after OnCompleted; nothing here raises errors, so OnError rethrows.
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext;
        readonly Action onCompleted;
        bool stopped;

        public AnonymousObserver(Action<T> onNext, Action onCompleted)
        {
            this.onNext = onNext;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) { if (!stopped) onNext?.Invoke(value); }
        public void OnError(Exception error) => ExceptionDispatchInfo.Capture(error).Throw();
        public void OnCompleted() { if (stopped) return; stopped = true; onCompleted?.Invoke(); }
    }

    public interface IScheduler
    {
        IDisposable Schedule(TimeSpan dueTime, Action action);
    }

    public static class Scheduler
    {
        // Time-based operators default to MainThread (scaled time).
        public static readonly IScheduler MainThread = new FrameClock.MainThreadScheduler(false);
        public static readonly IScheduler MainThreadIgnoreTimeScale = new FrameClock.MainThreadScheduler(true);
    }

    // The frame pump behind the schedulers: one engine update hook (re-added after StandIn.Engine.Reset, which
    // also drops everything pending from before the reset).
    internal static class FrameClock
    {
        internal sealed class Item : IDisposable
        {
            public bool cancelled, unscaled, everyFrame;
            public double due, period;     // period > 0: repeats, catching up on long frames
            public int frame = -1;         // >= 0: runs once Time.frameCount reaches it
            public Action action;
            public void Dispose() { cancelled = true; }
        }

        internal sealed class MainThreadScheduler : IScheduler
        {
            readonly bool unscaled;
            public MainThreadScheduler(bool unscaled) { this.unscaled = unscaled; }
            public IDisposable Schedule(TimeSpan dueTime, Action action) => At(dueTime, TimeSpan.Zero, action);

            internal IDisposable At(TimeSpan dueTime, TimeSpan period, Action action)
            {
                Ensure();
                var it = new Item { unscaled = unscaled, action = action, period = period.TotalSeconds };
                it.due = (unscaled ? unscaledNow : scaledNow) + Math.Max(0, dueTime.TotalSeconds);
                items.Add(it);
                return it;
            }
        }

        static readonly List<Item> items = new List<Item>();
        static readonly Action tick = Tick;
        static double scaledNow, unscaledNow;
        static int generation = -1;

        static void Ensure()
        {
            if (generation != StandIn.Engine.Generation) { items.Clear(); generation = StandIn.Engine.Generation; }
            if (!StandIn.Engine.UpdateHooks.Contains(tick)) StandIn.Engine.UpdateHooks.Add(tick);
        }

        internal static IDisposable EveryFrame(Action action)
        {
            Ensure();
            var it = new Item { everyFrame = true, action = action };
            items.Add(it);
            return it;
        }

        internal static IDisposable AfterFrames(int frames, Action action)
        {
            Ensure();
            var it = new Item { frame = Time.frameCount + Math.Max(frames, 0), action = action };
            items.Add(it);
            return it;
        }

        static bool Ready(Item it)
        {
            if (it.everyFrame) return true;
            if (it.frame >= 0) return Time.frameCount >= it.frame;
            return (it.unscaled ? unscaledNow : scaledNow) >= it.due;
        }

        // Items added while this runs wait for the next frame.
        static void Tick()
        {
            scaledNow += Time.deltaTime;
            unscaledNow += Time.unscaledDeltaTime;
            var run = new List<Item>();
            foreach (var it in items) if (!it.cancelled && Ready(it)) run.Add(it);
            try
            {
                foreach (var it in run.OrderBy(i => i.everyFrame || i.frame >= 0 ? double.MinValue : i.due))
                {
                    if (it.cancelled) continue;
                    if (it.period > 0)
                    {
                        double now = it.unscaled ? unscaledNow : scaledNow;
                        while (!it.cancelled && it.due <= now) { it.due += it.period; it.action(); }
                    }
                    else
                    {
                        if (!it.everyFrame) it.cancelled = true;
                        it.action();
                    }
                }
            }
            finally { items.RemoveAll(it => it.cancelled); }
        }
    }
}
