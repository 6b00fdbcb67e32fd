// Stand-in for the Unity engine's value types and services (UnityEngine), which do not run here:
// maths, time, logging, the screen, input set by the host for one frame, PlayerPrefs kept in a
// file in the working directory, and assets (textures, text, audio) with no device behind them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Every service here is static and shared, and the host drives it by calling Input.Click,
    /// Press or SetAxis before a frame and Input.endFrame after it.
    /// </summary>
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
        {
        }

        public Rect(Rect source) : this(source.x, source.y, source.width, source.height)
        {
        }

        public Vector2 position { get { return new Vector2(x, y); } }
        public Vector2 size { get { return new Vector2(width, height); } }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        public static float Range(float min, float max)
        {
            // NextDouble is below 1, so max itself never comes back, unlike Unity, whose float
            // Range includes max.
            return min + (float)generator.NextDouble() * (max - min);
        }
    }

    public static class Time
    {
        /// <summary>
        /// This only changes when the host sets it, whereas Unity advances it every frame.
        /// </summary>
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain fixed fields, whereas Unity's values follow the window.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Application
    {
        public static bool quitRequested;
        public static readonly List<string> openedURLs = new List<string>();

        public static void Quit() { quitRequested = true; }
        public static void OpenURL(string url) { openedURLs.Add(url); }
    }

    public enum KeyCode { Mouse0 = 323 }

    public static class Input
    {
        public static Vector2 mousePosition;
        static bool mouseClicked;
        static readonly HashSet<string> buttons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Mouse0 && mouseClicked; }
        /// <summary>
        /// A click counts as down and up in the same frame, and GetButtonUp tests the same set as
        /// GetButtonDown, whereas Unity reports these on separate frames.
        /// </summary>
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseClicked; }
        public static bool GetButtonDown(string buttonName) { return buttons.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return buttons.Contains(buttonName); }

        public static float GetAxis(string axisName)
        {
            float value;
            return axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        // the host's side: input for the coming frame, a left click (down and up) at a GUI position
        public static void Click(float x, float y)
        {
            mouseClicked = true;
            mousePosition = new Vector2(x, Screen.height - y);
        }

        public static void Press(string buttonName) { buttons.Add(buttonName); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void endFrame()
        {
            mouseClicked = false;
            buttons.Clear();
            axes.Clear();
        }
    }

    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.json";
        static Dictionary<string, string> prefs;

        static Dictionary<string, string> all()
        {
            if (prefs == null)
                prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            return prefs;
        }

        public static void SetString(string key, string value)
        {
            all()[key] = value;
            File.WriteAllText(file, JsonSerializer.Serialize(prefs));
        }

        public static string GetString(string key)
        {
            string value;
            return all().TryGetValue(key, out value) ? value : string.Empty;
        }

        public static bool HasKey(string key) { return all().ContainsKey(key); }

        internal static void reload() { prefs = null; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Texture : Object
    {
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, whereas Unity clears it when a clip that does not loop
        /// ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }
}
