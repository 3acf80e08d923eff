// Stand-in for UniRx (reactive extensions for Unity): pointer triggers (components that turn EventSystems pointer
// events into streams), the Button/Toggle binders, and the destroy trigger behind AddTo(Component).
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UniRx.Triggers
{
    // Added to a GameObject by the OnPointer*AsObservable extensions; ExecuteEvents reaches it like any handler.
    // The streams complete when the object is destroyed.
    public class ObservablePointerTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// One component serves all five pointer events, with one lazily made Subject per event in
        /// the order down, up, enter, exit, click; UniRx instead adds a separate trigger component
        /// for each event.
        /// </summary>
        readonly Subject<PointerEventData>[] streams = new Subject<PointerEventData>[5];

        internal static IObservable<PointerEventData> Stream(Component c, int kind)
        {
            var t = c.GetComponent<ObservablePointerTrigger>() ?? c.gameObject.AddComponent<ObservablePointerTrigger>();
            return t.streams[kind] ?? (t.streams[kind] = new Subject<PointerEventData>());
        }

        public void OnPointerDown(PointerEventData eventData) => streams[0]?.OnNext(eventData);
        public void OnPointerUp(PointerEventData eventData) => streams[1]?.OnNext(eventData);
        public void OnPointerEnter(PointerEventData eventData) => streams[2]?.OnNext(eventData);
        public void OnPointerExit(PointerEventData eventData) => streams[3]?.OnNext(eventData);
        public void OnPointerClick(PointerEventData eventData) => streams[4]?.OnNext(eventData);

        void OnDestroy()
        {
            foreach (var s in streams) s?.OnCompleted();
        }
    }

    // Disposes what was added to it (AddTo(Component)) when its GameObject is destroyed.
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        [NonSerialized] readonly CompositeDisposable disposables = new CompositeDisposable();

        internal void Add(IDisposable d) => disposables.Add(d);

        void OnDestroy() => disposables.Dispose();
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component)
            => ObservablePointerTrigger.Stream(component, 0);

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component)
            => ObservablePointerTrigger.Stream(component, 1);

        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this UIBehaviour component)
            => ObservablePointerTrigger.Stream(component, 2);

        public static IObservable<PointerEventData> OnPointerExitAsObservable(this UIBehaviour component)
            => ObservablePointerTrigger.Stream(component, 3);

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component)
            => ObservablePointerTrigger.Stream(component, 4);
    }
}

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button)
            => Observable.Create<Unit>(o =>
            {
                UnityEngine.Events.UnityAction call = () => o.OnNext(Unit.Default);
                button.onClick.AddListener(call);
                return Disposable.Create(() => button.onClick.RemoveListener(call));
            });

        // The current value on subscribe, then each change.
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle)
            => Observable.Create<bool>(o =>
            {
                o.OnNext(toggle.isOn);
                UnityEngine.Events.UnityAction<bool> call = o.OnNext;
                toggle.onValueChanged.AddListener(call);
                return Disposable.Create(() => toggle.onValueChanged.RemoveListener(call));
            });
    }
}
