// Stand-in for UniRx (reactive extensions for Unity): the Observable factories and operators src uses, as extension
// methods on System.IObservable<T>; time-based ones run on the engine-driven main-thread schedulers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        internal static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);

        static IObserver<T> Observer<T>(Action<T> onNext, Action onCompleted) => new AnonymousObserver<T>(onNext, onCompleted);

        // ---------- subscribing ----------

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => Subscribe(source, onNext, null);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
            => source.Subscribe(Observer(onNext, onCompleted));

        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state, Action<T, TState> onNext)
            => Subscribe(source, x => onNext(x, state));

        public static IDisposable SubscribeWithState2<T, TState1, TState2>(this IObservable<T> source, TState1 state1, TState2 state2, Action<T, TState1, TState2> onNext)
            => Subscribe(source, x => onNext(x, state1, state2));

        public static IDisposable SubscribeWithState2<T, TState1, TState2>(this IObservable<T> source, TState1 state1, TState2 state2, Action<T, TState1, TState2> onNext, Action<TState1, TState2> onCompleted)
            => Subscribe(source, x => onNext(x, state1, state2), () => onCompleted(state1, state2));

        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        // Disposed when the component's GameObject is destroyed.
        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null) { disposable.Dispose(); return disposable; }
            var go = gameObjectComponent.gameObject;
            var trigger = go.GetComponent<Triggers.ObservableDestroyTrigger>() ?? go.AddComponent<Triggers.ObservableDestroyTrigger>();
            trigger.Add(disposable);
            return disposable;
        }

        // ---------- factories ----------

        public static IObservable<long> Timer(TimeSpan dueTime)
            => Create<long>(o => Scheduler.MainThread.Schedule(dueTime, () => { o.OnNext(0); o.OnCompleted(); }));

        /// <summary>
        /// The scheduler is cast to the stub's main-thread scheduler, so passing any other
        /// IScheduler throws InvalidCastException. UniRx's Interval accepts any scheduler.
        /// </summary>
        public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler)
            => Create<long>(o =>
            {
                long i = 0;
                return ((FrameClock.MainThreadScheduler)scheduler).At(period, period, () => o.OnNext(i++));
            });

        public static IObservable<long> EveryUpdate()
            => Create<long>(o =>
            {
                long i = 0;
                return FrameClock.EveryFrame(() => o.OnNext(i++));
            });

        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source)
            => Create<T>(o =>
            {
                foreach (var x in source) o.OnNext(x);
                o.OnCompleted();
                return Disposable.Empty;
            });

        // ---------- operators ----------

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
            => Create<T>(o => source.Subscribe(Observer<T>(x => { if (predicate(x)) o.OnNext(x); }, o.OnCompleted)));

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
            => Create<TR>(o => source.Subscribe(Observer<T>(x => o.OnNext(selector(x)), o.OnCompleted)));

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => source.Select(_ => Unit.Default);

        /// <summary>
        /// A negative count completes at once here, unlike UniRx, which throws
        /// ArgumentOutOfRangeException. A count of zero completes at once in both.
        /// </summary>
        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
            => Create<T>(o =>
            {
                if (count <= 0) { o.OnCompleted(); return Disposable.Empty; }
                int left = count;
                var d = new SingleDisposable();
                d.Set(source.Subscribe(Observer<T>(x =>
                {
                    if (left <= 0) return;
                    left--;
                    o.OnNext(x);
                    if (left == 0) { d.Dispose(); o.OnCompleted(); }
                }, o.OnCompleted)));
                return d;
            });

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
            => Create<T>(o =>
            {
                bool done = false;
                var d = new SingleDisposable();
                d.Set(source.Subscribe(Observer<T>(x =>
                {
                    if (done) return;
                    if (predicate(x)) { o.OnNext(x); return; }
                    done = true;
                    d.Dispose();
                    o.OnCompleted();
                }, o.OnCompleted)));
                return d;
            });

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
            => Create<T>(o =>
            {
                bool done = false;
                var main = new SingleDisposable();
                var stop = new SingleDisposable();
                stop.Set(other.Subscribe(Observer<TOther>(_ =>
                {
                    if (done) return;
                    done = true;
                    main.Dispose();
                    stop.Dispose();
                    o.OnCompleted();
                }, null)));
                if (!done)
                    main.Set(source.Subscribe(Observer<T>(x => { if (!done) o.OnNext(x); }, () =>
                    {
                        if (done) return;
                        done = true;
                        stop.Dispose();
                        o.OnCompleted();
                    })));
                return Disposable.Create(() => { main.Dispose(); stop.Dispose(); });
            });

        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value)
            => Create<T>(o =>
            {
                o.OnNext(value);
                return source.Subscribe(o);
            });

        // Observable.Merge(a, b, ...) and a.Merge(b, ...): completes when every source has completed.
        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds)
            => Create<T>(o =>
            {
                var all = new List<IObservable<T>> { first };
                all.AddRange(seconds);
                int running = all.Count;
                var subs = new CompositeDisposable();
                foreach (var s in all)
                    subs.Add(s.Subscribe(Observer<T>(o.OnNext, () => { if (--running == 0) o.OnCompleted(); })));
                return subs;
            });

        // Emits the latest value once dueTime (scaled time) has passed without another one.
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime)
            => Throttled(source, emit => Scheduler.MainThread.Schedule(dueTime, emit));

        // Emits the latest value once frameCount frames have passed without another one.
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount)
            => Throttled(source, emit => FrameClock.AfterFrames(frameCount, emit));

        static IObservable<T> Throttled<T>(IObservable<T> source, Func<Action, IDisposable> schedule)
            => Create<T>(o =>
            {
                T latest = default;
                bool has = false;
                var current = new SingleDisposable();
                Action emit = () => { if (has) { has = false; o.OnNext(latest); } };
                var sub = source.Subscribe(Observer<T>(x =>
                {
                    latest = x;
                    has = true;
                    current.Dispose();
                    current = new SingleDisposable();
                    current.Set(schedule(emit));
                }, () => { current.Dispose(); emit(); o.OnCompleted(); }));
                return Disposable.Create(() => { current.Dispose(); sub.Dispose(); });
            });
    }
}
