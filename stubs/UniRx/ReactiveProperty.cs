// Stand-in for UniRx (reactive extensions for Unity): ReactiveProperty family (publishes on change, current value on
// subscribe) and ReactiveCollection (a list whose indexer set raises ObserveReplace).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    [Serializable]
    public class ReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        [SerializeField] T value;
        [NonSerialized] Subject<T> publisher;

        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                publisher?.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var d = (publisher ?? (publisher = new Subject<T>())).Subscribe(observer);
            observer.OnNext(value);
            return d;
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();
    }

    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { public IntReactiveProperty() { } public IntReactiveProperty(int v) : base(v) { } }
    [Serializable] public class FloatReactiveProperty : ReactiveProperty<float> { public FloatReactiveProperty() { } public FloatReactiveProperty(float v) : base(v) { } }
    [Serializable] public class BoolReactiveProperty : ReactiveProperty<bool> { public BoolReactiveProperty() { } public BoolReactiveProperty(bool v) : base(v) { } }
    [Serializable] public class Vector3ReactiveProperty : ReactiveProperty<Vector3> { public Vector3ReactiveProperty() { } public Vector3ReactiveProperty(Vector3 v) : base(v) { } }

    // Inspector range of a float/int reactive property.
    public class RangeReactivePropertyAttribute : PropertyAttribute
    {
        public RangeReactivePropertyAttribute(float min, float max) { }
    }

    // src only needs to hear that an item was replaced, not which.
    public struct CollectionReplaceEvent<T> { }

    // A list (IEnumerable, not IObservable, so LINQ stays unambiguous) that reports replaced items.
    [Serializable]
    public class ReactiveCollection<T> : Collection<T>
    {
        [NonSerialized] Subject<CollectionReplaceEvent<T>> replace;

        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) { foreach (var item in collection) Add(item); }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            replace?.OnNext(new CollectionReplaceEvent<T>());
        }

        public IObservable<CollectionReplaceEvent<T>> ObserveReplace() => replace ?? (replace = new Subject<CollectionReplaceEvent<T>>());
    }
}
