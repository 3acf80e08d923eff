// Stand-in for the Unity engine: SceneManager and Scene over the scene builders the host registers; Resources
using System;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Additive = 1 }

    public struct Scene
    {
        internal StandIn.SceneData data;
        internal Scene(StandIn.SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
        public int handle => data?.handle ?? 0;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : StandIn.Engine.Roots(data);
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => data?.handle ?? 0;
    }

    public static class SceneManager
    {
        public static int sceneCount => StandIn.Engine.SceneCount;
        public static Scene GetSceneAt(int index) => new Scene(StandIn.Engine.SceneAt(index));
        public static Scene GetActiveScene() => new Scene(StandIn.Engine.ActiveScene);
        public static void SetActiveScene(Scene scene) => StandIn.Engine.SetActiveScene(scene.data);
        public static Scene GetSceneByName(string name) => new Scene(StandIn.Engine.SceneByName(name));
        /// <summary>
        /// The mode argument is ignored, so every load here adds a scene; in Unity,
        /// LoadSceneMode.Single closes the other loaded scenes first.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => StandIn.Engine.LoadSceneAsync(sceneName);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => StandIn.Engine.UnloadSceneAsync(scene.data);
    }
}

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => loaded;
    }

    // Host-registered objects first, then text files under <output>/Resources/<path>.<ext> as TextAssets.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (StandIn.Engine.resources.TryGetValue(path, out var obj)) return obj as T ?? (obj as GameObject)?.GetComponent<T>();
            // Only host-registered objects and text files can be found, so a path to any other
            // asset type gives null, whereas Unity loads any asset type stored under a Resources
            // folder.
            if (typeof(T) != typeof(TextAsset)) return null;
            string file = FindFile(path);
            if (file == null) return null;
            var asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
            StandIn.Engine.resources[path] = asset;
            return asset as T;
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, name + ".*"))
                if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta")) return f;
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // The asset is loaded and the request finished before it is returned, while in Unity a
            // ResourceRequest usually completes on a later frame.
            var request = new ResourceRequest { loaded = Load<T>(path) };
            request.Finish();
            return request;
        }
    }
}
