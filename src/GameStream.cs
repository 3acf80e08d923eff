using System;
using System.Collections.Generic;

/// <summary>
/// Global event bus. Publish delivers at once, in subscription order, to every subscriber of the
/// event's type (or of a base type of it). Handlers may publish, subscribe and unsubscribe while a
/// publish runs: each publish works on a snapshot of the subscribers, a subscriber added during it
/// first hears the next event, and one removed during it hears nothing more.
/// </summary>
public class GameStream {
	class Subscription : IDisposable {
		public readonly Type type;
		public readonly Action<object> onNext;
		public bool disposed;
		readonly GameStream stream;

		public Subscription(GameStream stream, Type type, Action<object> onNext) {
			this.stream = stream;
			this.type = type;
			this.onNext = onNext;
		}

		public void Dispose() {
			if (disposed) return;
			disposed = true;
			stream.subscriptions.Remove(this);
		}
	}

	class TypedStream<T> : IObservable<T> {
		readonly GameStream stream;

		public TypedStream(GameStream stream) {
			this.stream = stream;
		}

		public IDisposable Subscribe(IObserver<T> observer) {
			var subscription = new Subscription(stream, typeof(T), e => observer.OnNext((T)e));
			stream.subscriptions.Add(subscription);
			return subscription;
		}
	}

	readonly List<Subscription> subscriptions = new List<Subscription>();
	readonly Dictionary<Type, object> streams = new Dictionary<Type, object>();

	public IObservable<T> EventsOfType<T>() {
		object s;
		if (!streams.TryGetValue(typeof(T), out s)) {
			s = new TypedStream<T>(this);
			streams.Add(typeof(T), s);
		}
		return (IObservable<T>)s;
	}

	public void Publish<T>(T evt) {
		if (evt == null) return;
		Type type = evt.GetType();
		Subscription[] snapshot = subscriptions.ToArray();
		for (int i = 0; i < snapshot.Length; i++) {
			Subscription s = snapshot[i];
			if (!s.disposed && s.type.IsAssignableFrom(type)) {
				s.onNext(evt);
			}
		}
	}
}
