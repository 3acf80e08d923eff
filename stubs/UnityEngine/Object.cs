// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and their lifecycle
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objName;

        public virtual string name { get => objName; set => objName = value; }

        public static implicit operator bool(Object o) => !IsNull(o);
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && destroyed);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)StandIn.Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)StandIn.Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)StandIn.Cloner.Clone(original, parent, worldPositionStays);

        /// <summary>
        /// Only a game object can be passed here, unlike Unity's Destroy, which also takes a single
        /// component.
        /// </summary>
        public static void Destroy(GameObject obj) => StandIn.Engine.Destroy(obj, false);
        public static void DestroyImmediate(GameObject obj) => StandIn.Engine.Destroy(obj, true);
        public static void DontDestroyOnLoad(GameObject target) => StandIn.Engine.DontDestroyOnLoad(target);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in StandIn.Engine.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components) if (c is T t) return t;
            }
            return null;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform tf;
        [NonSerialized] internal bool selfActive = true;
        [NonSerialized] internal bool lifeActive;      // whether the lifecycle sees it as active
        [NonSerialized] internal StandIn.SceneData sceneData;   // null: an asset (prefab), outside every scene
        [NonSerialized] internal bool dying;

        public int layer;
        public string tag = "Untagged";

        // The only component the scripts and the host name here is RectTransform.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Any type in the list other than RectTransform is ignored here, unlike Unity's
            // constructor, which adds a component of each listed type.
            tf = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            tf.go = this;
            this.components.Add(tf);
            StandIn.Engine.Register(this);
        }

        public Transform transform => tf;
        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (tf.parent == null || tf.parent.go.activeInHierarchy);
        public Scene scene => new Scene(sceneData);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            StandIn.Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Only the first type of each RequireComponent is added here, unlike Unity, which also
            // adds its second and third types.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!rc.m_Type0.IsAbstract && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(tf is RectTransform)) { tf.ReplaceWith(new RectTransform()); return tf; }
                return null;
            }
            if (StandIn.Engine.NeedsRect(type) && !(tf is RectTransform)) tf.ReplaceWith(new RectTransform());
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            StandIn.Engine.SyncComponent(c, lifeActive);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in components) if (c is T t) l.Add(t); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(this, includeInactive, l, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(this, includeInactive, l, false);
            return l.ToArray();
        }
        static bool Collect<T>(GameObject g, bool inactive, List<T> l, bool first)
        {
            if (!inactive && !g.activeInHierarchy) return false;
            foreach (var c in g.components) if (c is T t) { l.Add(t); if (first) return true; }
            foreach (var ch in g.tf.children.ToArray()) if (Collect(ch.go, inactive, l, first) && first) return true;
            return false;
        }
        public T GetComponentInParent<T>()
        {
            // Inactive objects are not skipped on this walk up, unlike Unity, which by default
            // returns a component only from an active object.
            for (var t = tf; t != null; t = t.parent)
                foreach (var c in t.go.components) if (c is T r) return r;
            return default;
        }

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        // Reaches every MonoBehaviour of an active object, enabled or not.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool any = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && StandIn.Engine.Message(mb, methodName, value)) any = true;
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            foreach (var go in StandIn.Engine.AllObjects()) if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        // An active object by name.
        public static GameObject Find(string name)
        {
            // The name is compared whole, so a path such as "Parent/Child" finds nothing here,
            // unlike Unity, which follows the hierarchy.
            foreach (var go in StandIn.Engine.AllObjects()) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken;

        public GameObject gameObject => go;
        public Transform transform => go?.tf;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool isEnabled = true;
        [NonSerialized] internal bool enabledCalled;   // OnEnable ran and OnDisable has not
        [NonSerialized] internal bool started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (go != null) StandIn.Engine.SyncComponent(this, go.lifeActive);
            }
        }

        public bool isActiveAndEnabled => isEnabled && go != null && go.lifeActive;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
        public void StopAllCoroutines() => StandIn.Engine.StopCoroutines(this);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool stopped, done;
        internal object waitFor;
        internal float waitUntil;
        internal int readyFrame;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float progressValue;
        internal bool done;
        public bool allowSceneActivation { get; set; } = true;
        public float progress => progressValue;
        public bool isDone => done;
        internal void Finish() { progressValue = 1f; done = true; }
    }
}
