// Stand-in for the Unity engine: Time, Input, KeyCode, Screen, Cursor, Debug, Application, PlayerPrefs, LayerMask
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Nothing changes the time scale: scaled and unscaled time run alike.
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            deltaTime = time = 0f;
            frameCount = 0;
        }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }
    }

    public enum KeyCode
    {
        Backspace = 8, Return = 13, Escape = 27, Space = 32, Alpha1 = 49,
        E = 101, M = 109, P = 112, Q = 113, RightArrow = 275, LeftArrow = 276,
    }

    public static class Input
    {
        public static Vector3 mousePosition => StandIn.Engine.mousePosition;
        public static bool GetMouseButton(int button) => StandIn.Engine.keys.Contains(-1 - button);
        public static bool GetMouseButtonDown(int button) => StandIn.Engine.keysDown.Contains(-1 - button);
        public static bool GetMouseButtonUp(int button) => StandIn.Engine.keysUp.Contains(-1 - button);
        public static bool GetKeyDown(KeyCode key) => StandIn.Engine.keysDown.Contains((int)key);
    }

    public static class Screen
    {
        public static int width => StandIn.Engine.ScreenWidth;
        public static int height => StandIn.Engine.ScreenHeight;
    }

    public static class Cursor
    {
        public static bool visible => true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message)
        {
            // Besides printing, this stub collects every error in Engine.Errors, and the tests
            // check that list is empty; Unity only logs the error.
            StandIn.Engine.Errors.Add(message?.ToString());
            Console.Error.WriteLine("Error: " + message);
        }
        public static void LogErrorFormat(string format, params object[] args) => LogError(args.Length == 0 ? format : string.Format(format, args));
        public static void LogException(Exception exception) => LogError(exception);
        /// <summary>
        /// Draws nothing in this stub; in Unity the line shows in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11,
        LinuxPlayer = 13, PS4 = 25, XboxOne = 27, Switch = 32,
    }

    public static class Application
    {
        /// <summary>
        /// Fixed to Android in this stub; Unity gives the platform that is actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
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
        public static string GetString(string key) => prefs.TryGetValue(key, out var v) ? v : "";
        public static void SetString(string key, string value) => prefs[key] = value;
        public static void DeleteAll() => prefs.Clear();
    }

    public static class LayerMask
    {
        // The project's layer table: Unity's built-in layers and the names the scripts ask for.
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "GameTrigger", "ObjectiveTrigger", "PlayerMover", "PlayerMoverFlying",
        };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
