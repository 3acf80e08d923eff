using UnityEngine;

public class GBCameraEvent {
	public enum EventType {
		Shake,
		Move,
	}

	public class EventInfo {
		// "light" or the strength named by an animation event.
		public string strength;
		public Vector3 position;
	}

	public EventType type;
	public EventInfo info;
}
