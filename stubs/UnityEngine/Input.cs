// Stands in for Unity's input, screen, time, application, log, cursor and player prefs (UnityEngine);
// not the real thing, it draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        static readonly List<KeyCode> Down = new List<KeyCode>();
        static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        static float _scroll;

        /// <summary>Screen pixels, origin bottom left.</summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>Presses or releases a key or mouse button at once; GetKeyDown/GetKeyUp see it during the next frame.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && Held.Add(key))
                Down.Add(key);
            else if (!held && Held.Remove(key))
                Up.Add(key);
        }

        /// <summary>The "Mouse ScrollWheel" axis for the next frame.</summary>
        public static void SetScroll(float delta) => _scroll = delta;

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// Gives 0 for any other name, where Unity throws an ArgumentException for an axis that is
        /// not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? _scroll : 0f;

        internal static bool AnyMouseButton => GetMouseButton(0) || GetMouseButton(1) || GetMouseButton(2);

        internal static KeyCode FirstKeyDown
        {
            get
            {
                foreach (KeyCode key in Down)
                    if (key < KeyCode.Mouse0)
                        return key;
                return KeyCode.None;
            }
        }

        internal static void EndFrame()
        {
            Down.Clear();
            Up.Clear();
            _scroll = 0f;
        }

        internal static void Reset()
        {
            Held.Clear();
            EndFrame();
            mousePosition = new Vector3();
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Always LinuxPlayer, unlike Unity, which reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// The current directory, not the game's data folder that Unity returns.
        /// </summary>
        public static string dataPath => Directory.GetCurrentDirectory();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Cursor
    {
        /// <summary>
        /// Empty here, while Unity changes the cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    /// <summary>Kept in PlayerPrefs.json in the current directory.</summary>
    public static class PlayerPrefs
    {
        const string File = "PlayerPrefs.json";

        static Dictionary<string, string> Read() => System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File))
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) =>
            Read().TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value;
            System.IO.File.WriteAllText(File, JsonSerializer.Serialize(prefs));
        }
    }
}
