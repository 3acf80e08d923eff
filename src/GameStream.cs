using System;
using UniRx;

/// <summary>
/// Global event bus. Publish delivers at once, in subscription order, to every subscriber of the
/// event's type (or of a base type of it). Handlers may publish, subscribe and unsubscribe while a
/// publish runs (the Subject works on a snapshot of its subscribers).
/// </summary>
public class GameStream {
	readonly Subject<object> events = new Subject<object>();

	public IObservable<T> EventsOfType<T>() {
		return events.Where(e => e is T).Select(e => (T)e);
	}

	public void Publish<T>(T evt) {
		events.OnNext(evt);
	}
}
