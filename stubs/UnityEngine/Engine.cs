// Stand-in for the Unity engine: StandIn.Engine, the host's handle that runs frames, input, scenes and resources
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    internal sealed class SceneData
    {
        internal string name;
        internal bool loaded;
        internal int handle;
    }

    public static class Engine
    {
        // Per-frame ticks of the libraries (UniRx clock, DOTween). Cleared by Reset: compare Generation and re-add.
        internal static readonly List<Action> UpdateHooks = new List<Action>();
        internal static readonly List<Action> FixedHooks = new List<Action>();
        internal static int Generation;

        // Every error and exception logged (Debug.LogError*, exceptions thrown by game code during messages).
        public static readonly List<string> Errors = new List<string>();
        public static bool QuitRequested { get; internal set; }
        public const int ScreenWidth = 1920, ScreenHeight = 1080;
        public static Vector3 mousePosition { get; set; }
        // Social sign-in: whether the local user is signed in, and what Authenticate answers.
        internal static bool SignedIn;
        public static bool SignInAnswer = true;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<(AsyncOperation op, string name, SceneData unload)> sceneOps = new List<(AsyncOperation, string, SceneData)>();
        internal static readonly Dictionary<string, UnityEngine.Object> resources = new Dictionary<string, UnityEngine.Object>();
        internal static readonly HashSet<int> keys = new HashSet<int>(), keysDown = new HashSet<int>(), keysUp = new HashSet<int>();
        static readonly HashSet<int> nextDown = new HashSet<int>(), nextUp = new HashSet<int>();
        static SceneData active, building, ddol;
        static int nextHandle;
        static bool inEndOfFrame;

        static Engine() { Reset(); }

        public static void Reset()
        {
            objects.Clear(); pendingStart.Clear(); coroutines.Clear(); pendingDestroy.Clear();
            scenes.Clear(); sceneBuilders.Clear(); sceneOps.Clear(); resources.Clear();
            keys.Clear(); keysDown.Clear(); keysUp.Clear(); nextDown.Clear(); nextUp.Clear();
            UpdateHooks.Clear(); FixedHooks.Clear();
            Errors.Clear();
            Generation++;
            QuitRequested = false; SignedIn = false; SignInAnswer = true;
            mousePosition = Vector3.zero;
            Time.Reset();
            PlayerPrefs.DeleteAll();
            building = null;
            ddol = new SceneData { name = "DontDestroyOnLoad", loaded = true, handle = -1 };
            active = NewScene("Untitled");
            active.loaded = true;
        }

        // ---------- frames ----------

        public static void Step(float dt)
        {
            keysDown.Clear(); keysUp.Clear();
            keysDown.UnionWith(nextDown); keysUp.UnionWith(nextUp);
            nextDown.Clear(); nextUp.Clear();
            Time.Advance(dt);

            RunSceneOps();

            foreach (var b in pendingStart.ToArray())
            {
                pendingStart.Remove(b);
                if (b.destroyed || b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                Call(b, "Start");
            }

            // FixedUpdate and the FixedHooks run exactly once per Step whatever dt is, whereas
            // Unity runs FixedUpdate zero or more times a frame to keep pace with its fixed
            // timestep.
            Broadcast("FixedUpdate");
            Run(FixedHooks);
            Broadcast("Update");
            Run(UpdateHooks);
            RunCoroutines(false);
            Broadcast("LateUpdate");
            foreach (var o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
            inEndOfFrame = true;
            RunCoroutines(true);
            inEndOfFrame = false;
        }

        static void Run(List<Action> hooks)
        {
            foreach (var h in hooks.ToArray())
            {
                try { h(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Broadcast(string message)
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.lifeActive) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled) Call(mb, message);
            }
        }

        // Delivers OnApplicationPause(bool) to every active behaviour, as the device does when the app sleeps or wakes.
        public static void ApplicationPause(bool paused)
        {
            foreach (var go in objects.ToArray())
                if (go.lifeActive)
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour mb && mb.isActiveAndEnabled) Message(mb, "OnApplicationPause", paused);
        }

        // ---------- input ----------

        public static void SetMouseButton(int button, bool down) => SetInput(-1 - button, down);
        public static void SetKey(KeyCode key, bool down) => SetInput((int)key, down);

        static void SetInput(int code, bool down)
        {
            if (down == keys.Contains(code)) return;
            if (down) { keys.Add(code); nextDown.Add(code); } else { keys.Remove(code); nextUp.Add(code); }
        }

        // ---------- objects and lifecycle ----------

        internal static void Register(GameObject go)
        {
            go.sceneData = building ?? active;
            go.lifeActive = building == null;
            objects.Add(go);
        }

        // A GameObject outside every scene, as a prefab asset: no lifecycle runs on it; Instantiate makes live copies.
        public static GameObject Prefab(string name) => Detached(name, false);

        internal static GameObject Detached(string name, bool rect)
        {
            var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.sceneData = null;
            go.lifeActive = false;
            objects.Remove(go);
            return go;
        }

        // Puts a detached hierarchy into the current scene and runs its lifecycle.
        internal static void Attach(GameObject root)
        {
            SetScene(root, building ?? active);
            Sync(root);
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed) yield return go;
        }

        internal static bool NeedsRect(Type t)
            => typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(t) || t == typeof(Canvas);

        static bool Deferred(GameObject go) => building != null && go.sceneData == building;

        internal static bool Alive(GameObject go) => go.sceneData != null && !go.destroyed && !go.dying && go.activeInHierarchy;

        // Brings the lifecycle of go and its children in line with their active state.
        internal static void Sync(GameObject go)
        {
            if (Deferred(go)) return;
            bool now = Alive(go);
            if (now != go.lifeActive)
            {
                go.lifeActive = now;
                foreach (var c in go.components.ToArray())
                {
                    if (!now && c is MonoBehaviour mb) StopCoroutines(mb);
                    SyncComponent(c, now);
                }
            }
            foreach (var ch in go.tf.children.ToArray()) Sync(ch.go);
        }

        internal static void SyncComponent(Component c, bool active)
        {
            if (c.destroyed || Deferred(c.go)) return;
            if (active && !c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour) Call(c, "Awake");
                if (c.destroyed || !c.go.lifeActive) return;
            }
            if (c is Behaviour b)
            {
                bool want = active && b.enabled && c.go.lifeActive;
                if (want == b.enabledCalled) return;
                b.enabledCalled = want;
                if (c is MonoBehaviour) Call(c, want ? "OnEnable" : "OnDisable");
                if (want && !b.started && c is MonoBehaviour && !pendingStart.Contains(b)) pendingStart.Add(b);
            }
        }

        internal static void Reparented(GameObject go)
        {
            var p = go.tf.parentTf;
            if (p != null && p.go.sceneData != go.sceneData) SetScene(go, p.go.sceneData);
            Sync(go);
        }

        static void SetScene(GameObject go, SceneData s)
        {
            if (go.sceneData == null && s != null && !objects.Contains(go)) objects.Add(go);
            if (s == null) objects.Remove(go);
            go.sceneData = s;
            foreach (var ch in go.tf.children) SetScene(ch.go, s);
        }

        internal static void DontDestroyOnLoad(GameObject go)
        {
            if (go.sceneData != null) SetScene(go.tf.root.go, ddol);
        }

        // The scripts destroy whole objects only.
        internal static void Destroy(GameObject go, bool immediate)
        {
            if (ReferenceEquals(go, null) || go.destroyed) return;
            if (immediate) DestroyNow(go);
            else if (!pendingDestroy.Contains(go)) pendingDestroy.Add(go);
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            MarkDying(go);
            Sync(go);
            CallDestroy(go);
            go.tf.parentTf?.children.Remove(go.tf);
            go.tf.parentTf = null;
            MarkDestroyed(go);
        }

        static void MarkDying(GameObject go)
        {
            go.dying = true;
            foreach (var ch in go.tf.children) MarkDying(ch.go);
        }

        static void CallDestroy(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c.awoken && c is MonoBehaviour) Call(c, "OnDestroy");
            foreach (var ch in go.tf.children.ToArray()) CallDestroy(ch.go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (var c in go.components) c.destroyed = true;
            foreach (var ch in go.tf.children) MarkDestroyed(ch.go);
        }

        // ---------- messages ----------

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The most-derived method of that name with that many parameters, any access level.
        static MethodInfo Find(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(Declared))
                    if (mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethodDefinition) { m = mi; break; }
            return methods[(type, name, args)] = m;
        }

        internal static void Call(Component c, string name)
        {
            var m = Find(c.GetType(), name, 0);
            if (m != null) Invoke(c, m, null);
        }

        // Calls the named method with the argument (or with none); true if a method was found.
        internal static bool Message(MonoBehaviour mb, string name, object arg)
        {
            var m = Find(mb.GetType(), name, 1);
            if (m != null && (arg == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
            {
                Invoke(mb, m, new[] { arg });
                return true;
            }
            m = Find(mb.GetType(), name, 0);
            if (m == null) return false;
            Invoke(mb, m, null);
            return true;
        }

        static void Invoke(Component c, MethodInfo m, object[] args)
        {
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.go == null || !owner.go.lifeActive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines) if (co.owner == owner) co.stopped = true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.stopped || co.done) continue;
                if (co.owner.destroyed || !co.owner.go.lifeActive) { co.stopped = true; continue; }
                if (endOfFrame != co.waitFor is WaitForEndOfFrame) continue;
                if (!endOfFrame && !Ready(co)) continue;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.stopped || c.done);
        }

        static bool Ready(Coroutine co)
        {
            if (Time.frameCount < co.readyFrame) return false;
            switch (co.waitFor)
            {
                case WaitForSeconds _: return Time.time >= co.waitUntil;
                case WaitUntil u: return u.predicate();
                case Coroutine other: return other.done || other.stopped;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Advance(Coroutine co)
        {
            co.waitFor = null;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); co.done = true; return; }
            if (!more)
            {
                co.done = true;
                // Whoever waits on this coroutine goes on in the same frame.
                foreach (var waiter in coroutines.ToArray())
                    if (waiter.waitFor == co && !waiter.stopped && !waiter.done && waiter.owner.go.lifeActive) Advance(waiter);
                return;
            }
            object y = co.routine.Current;
            co.waitFor = y;
            co.readyFrame = Time.frameCount + (y is WaitForEndOfFrame && !inEndOfFrame ? 0 : 1);
            if (y is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
        }

        // ---------- scenes ----------

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        // Loads a scene at once, replacing the loaded ones (the host's boot scene).
        public static void LoadScene(string name)
        {
            foreach (var s in scenes.ToArray()) UnloadNow(s);
            active = NewScene(name);
            Build(active);
        }

        static SceneData NewScene(string name)
        {
            var s = new SceneData { name = name, handle = ++nextHandle };
            scenes.Add(s);
            return s;
        }

        static void Build(SceneData s)
        {
            var outer = building;
            building = s;
            try
            {
                if (sceneBuilders.TryGetValue(s.name, out var build)) build();
                else Debug.LogError("Scene '" + s.name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = outer; }
            s.loaded = true;
            foreach (var go in objects.ToArray())
                if (go.tf.parentTf == null) Sync(go);
        }

        static void UnloadNow(SceneData s)
        {
            foreach (var go in objects.ToArray())
                if (go.sceneData == s && go.tf.parentTf == null) DestroyNow(go);
            s.loaded = false;
            scenes.Remove(s);
            if (active == s) active = scenes.Count > 0 ? scenes[0] : null;
            // Unity refuses to unload the last loaded scene; here the scene goes anyway, and a new
            // empty scene named Untitled is loaded and made active in its place.
            if (active == null) { active = NewScene("Untitled"); active.loaded = true; }
        }

        // Every load is additive (the only mode the scripts use).
        internal static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            sceneOps.Add((op, name, null));
            return op;
        }

        internal static AsyncOperation UnloadSceneAsync(SceneData s)
        {
            var op = new AsyncOperation();
            if (s == null || !s.loaded) { op.Finish(); return op; }
            sceneOps.Add((op, null, s));
            return op;
        }

        // Loads climb to 0.9 over frames, wait there while activation is not allowed, then build the scene.
        static void RunSceneOps()
        {
            foreach (var entry in sceneOps.ToArray())
            {
                var op = entry.op;
                if (entry.unload != null)
                {
                    if (entry.unload.loaded) UnloadNow(entry.unload);
                }
                else if (op.progressValue < 0.9f)
                {
                    // Progress here is a fixed 0.3 per frame rather than real loading work: a new
                    // load reads 0.3, 0.6 and then 0.9 (capped by Math.Min) on the first three
                    // passes that see it. It is built on the fourth pass, or later if
                    // allowSceneActivation is false.
                    op.progressValue = Math.Min(0.9f, op.progressValue + 0.3f);
                    continue;
                }
                else if (!op.allowSceneActivation) continue;
                else Build(NewScene(entry.name));
                sceneOps.Remove(entry);
                op.Finish();
            }
        }

        internal static SceneData ActiveScene => active;
        internal static void SetActiveScene(SceneData s)
        {
            if (s != null && s.loaded && scenes.Contains(s)) active = s;
        }
        internal static SceneData SceneByName(string name) => scenes.Find(s => s.name == name);
        internal static int SceneCount => scenes.Count;
        internal static SceneData SceneAt(int i) => scenes[i];

        internal static GameObject[] Roots(SceneData s)
        {
            var list = new List<GameObject>();
            foreach (var go in objects) if (go.sceneData == s && go.tf.parentTf == null && !go.destroyed) list.Add(go);
            return list.ToArray();
        }

        // ---------- resources ----------

        public static void RegisterResource(string path, UnityEngine.Object obj) => resources[path] = obj;

        // The data folder (environment variable GAME_DATA_DIR, default ./data), absolute and created on use.
        public static string DataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "data" : dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
