using UnityEngine;

public class SingletonMonoBehaviour<T>: MonoBehaviour where T : SingletonMonoBehaviour<T> {
	private static T m_instance;
	
	public static T Instance {
		get {
			// instance isn't set yet..
			if (m_instance == null) {
				// ..then try to find the instance in the current scene...
				m_instance = FindObjectOfType<T>();
				// If none exists, a persistent host object is created.
				if (m_instance == null) {
					// ...or make one
					GameObject go = new GameObject(typeof(T).Name);
					m_instance = go.AddComponent<T>();
					DontDestroyOnLoad(go);
				}

				// Initialize runs once, on first access, not in Awake.
				if (!m_instance.initialized) {
					m_instance.Initialize();
					m_instance.initialized = true;
				}
			}

			return m_instance;
		}
	}

	protected bool initialized { get; set; }
	protected virtual void Initialize () { }

	private void Awake () {
		if (m_instance != null && m_instance != this) {
			// A second copy destroys itself while another instance exists, keeping one per type.
			DestroyImmediate(gameObject);
		}
	}
}
