// Stand-in for the Unity engine: Time, Input, KeyCode, Screen, Cursor, Debug, Application, PlayerPrefs, LayerMask
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
            timeScale = 1f; frameCount = 0; fixedDeltaTime = 0.02f;
        }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            fixedDeltaTime = dt;
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            frameCount++;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        public static Vector3 mousePosition => StandIn.Engine.mousePosition;
        public static bool GetMouseButton(int button) => StandIn.Engine.keys.Contains(-1 - button);
        public static bool GetMouseButtonDown(int button) => StandIn.Engine.keysDown.Contains(-1 - button);
        public static bool GetMouseButtonUp(int button) => StandIn.Engine.keysUp.Contains(-1 - button);
        public static bool GetKey(KeyCode key) => StandIn.Engine.keys.Contains((int)key);
        public static bool GetKeyDown(KeyCode key) => StandIn.Engine.keysDown.Contains((int)key);
    }

    public static class Screen
    {
        public static int width => StandIn.Engine.ScreenWidth;
        public static int height => StandIn.Engine.ScreenHeight;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message)
        {
            StandIn.Engine.Errors.Add(message?.ToString());
            Console.Error.WriteLine("Error: " + message);
        }
        public static void LogErrorFormat(string format, params object[] args) => LogError(args.Length == 0 ? format : string.Format(format, args));
        public static void LogException(Exception exception) => LogError(exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32,
    }

    public static class Application
    {
        public static RuntimePlatform platform => StandIn.Engine.Platform;
        public static string identifier => "com.example.game";
        public static string persistentDataPath => StandIn.Engine.DataPath;

        // Asks the host to stop; the process keeps running.
        public static void Quit()
        {
            StandIn.Engine.QuitRequested = true;
            Console.WriteLine("Application.Quit");
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> prefs = new Dictionary<string, string>();
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => prefs.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => prefs[key] = value;
        public static void DeleteAll() => prefs.Clear();
    }

    public struct LayerMask
    {
        // The project's layer table: Unity's built-in layers and the names the scripts ask for.
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Player", "Enemy", "GameTrigger", "ObjectiveTrigger", "PlayerMover", "PlayerMoverFlying",
        };

        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
