using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of prefab copies. Whether a copy is in use is decided by the IsActive callback alone:
/// callers free a copy by making IsActive false (disabling its animator, deactivating it...).
/// </summary>
public class ObjectPool {
	public class Settings {
		public int initialSize;
		public bool canGrow;
		/// <summary>Runs once on each new copy (parenting, caching, deactivating).</summary>
		public Action<GameObject> OnCreate;
		/// <summary>True while the copy is in use.</summary>
		public Func<GameObject, bool> IsActive;
		/// <summary>Runs on a free copy just before Get hands it out, and on every copy in Reset.</summary>
		public Action<GameObject> OnReset;
		/// <summary>Runs when a copy is handed back with Return.</summary>
		public Action<GameObject> OnReturn;
	}

	readonly GameObject prefab;
	readonly Settings settings;
	readonly List<GameObject> objects = new List<GameObject>();

	ObjectPool(GameObject prefab, Settings settings) {
		this.prefab = prefab;
		this.settings = settings;
	}

	/// <summary>
	/// Instantiates initialSize copies, as active as the prefab, and runs OnCreate on each.
	/// </summary>
	public static ObjectPool Create(GameObject prefab, Settings settings) {
		var pool = new ObjectPool(prefab, settings);
		for (int i = 0; i < settings.initialSize; i++) {
			pool.Add();
		}
		return pool;
	}

	GameObject Add() {
		GameObject obj = UnityEngine.Object.Instantiate(prefab);
		objects.Add(obj);
		if (settings.OnCreate != null) {
			settings.OnCreate(obj);
		}
		return obj;
	}

	/// <summary>
	/// The first free copy after OnReset, a new copy when none is free and the pool can grow, else
	/// null. The caller marks it as in use.
	/// </summary>
	public GameObject Get() {
		for (int i = 0; i < objects.Count; i++) {
			GameObject obj = objects[i];
			// Copies destroyed with their scene drop out of the pool.
			if (obj == null) {
				objects.RemoveAt(i--);
				continue;
			}
			if (!settings.IsActive(obj)) {
				if (settings.OnReset != null) {
					settings.OnReset(obj);
				}
				return obj;
			}
		}
		if (!settings.canGrow) {
			return null;
		}
		GameObject created = Add();
		if (settings.OnReset != null) {
			settings.OnReset(created);
		}
		return created;
	}

	public void Return(GameObject obj) {
		if (settings.OnReturn != null) {
			settings.OnReturn(obj);
		}
	}

	/// <summary>
	/// Runs OnReset on every copy, which takes back the ones in use.
	/// </summary>
	public void Reset() {
		ForEach(obj => {
			if (settings.OnReset != null) {
				settings.OnReset(obj);
			}
		});
	}

	public void ForEach(Action<GameObject> action) {
		objects.RemoveAll(obj => obj == null);
		GameObject[] snapshot = objects.ToArray();
		for (int i = 0; i < snapshot.Length; i++) {
			action(snapshot[i]);
		}
	}
}
