// Stand-in for UniRx (reactive extensions for Unity): pointer triggers (components that turn EventSystems pointer
// events into streams), the Button/Toggle binders, and the destroy trigger behind AddTo(Component).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UniRx.Triggers
{
    // Added to a GameObject by the OnPointer*AsObservable extensions; ExecuteEvents reaches it like any handler.
    // The streams complete when the object is destroyed.
    public class ObservablePointerTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [NonSerialized] internal Subject<PointerEventData> down, up, enter, exit, click;

        internal static IObservable<PointerEventData> Stream(Component c, Func<ObservablePointerTrigger, Subject<PointerEventData>> get, Action<ObservablePointerTrigger, Subject<PointerEventData>> set)
        {
            if (c == null || c.gameObject == null) return Observable.Create<PointerEventData>(o => { o.OnCompleted(); return null; });
            var t = c.GetComponent<ObservablePointerTrigger>() ?? c.gameObject.AddComponent<ObservablePointerTrigger>();
            var s = get(t);
            if (s == null) set(t, s = new Subject<PointerEventData>());
            return s;
        }

        public void OnPointerDown(PointerEventData eventData) => down?.OnNext(eventData);
        public void OnPointerUp(PointerEventData eventData) => up?.OnNext(eventData);
        public void OnPointerEnter(PointerEventData eventData) => enter?.OnNext(eventData);
        public void OnPointerExit(PointerEventData eventData) => exit?.OnNext(eventData);
        public void OnPointerClick(PointerEventData eventData) => click?.OnNext(eventData);

        void OnDestroy()
        {
            foreach (var s in new[] { down, up, enter, exit, click }) s?.OnCompleted();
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
            => ObservablePointerTrigger.Stream(component, t => t.down, (t, s) => t.down = s);

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component)
            => ObservablePointerTrigger.Stream(component, t => t.up, (t, s) => t.up = s);

        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this UIBehaviour component)
            => ObservablePointerTrigger.Stream(component, t => t.enter, (t, s) => t.enter = s);

        public static IObservable<PointerEventData> OnPointerExitAsObservable(this UIBehaviour component)
            => ObservablePointerTrigger.Stream(component, t => t.exit, (t, s) => t.exit = s);

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component)
            => ObservablePointerTrigger.Stream(component, t => t.click, (t, s) => t.click = s);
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
