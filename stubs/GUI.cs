// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUIStyle), which does not
// run here: there is no renderer, so each call records what was drawn this frame in GUI.drawn for
// the host to read. GUI.Button is hit by a click this frame in its rect; GUILayout has no layout
// to hit, so its buttons are never pressed and its slider keeps the value it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every call here only goes through GUI.record, which adds a DrawCall to the shared drawn list
    /// with the current GUI.color; the GUILayout calls record an empty Rect.
    /// </summary>
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture background;

        internal GUIStyleState copy()
        {
            return new GUIStyleState { textColor = textColor, background = background };
        }
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState focused = new GUIStyleState();
        public RectOffset border = new RectOffset();
        public RectOffset margin = new RectOffset();
        public RectOffset padding = new RectOffset();
        public RectOffset overflow = new RectOffset();
        public int fontSize;
        public Vector2 contentOffset;
        public float fixedWidth;
        public float fixedHeight;
        public FontStyle fontStyle;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.copy();
            focused = other.focused.copy();
            border = other.border;
            margin = other.margin;
            padding = other.padding;
            overflow = other.overflow;
            fontSize = other.fontSize;
            contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            fontStyle = other.fontStyle;
        }
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        /// <summary>One thing drawn: kind is label, texture, button, choice, field or slider.</summary>
        public class DrawCall
        {
            public string kind;
            public string text;
            public Texture texture;
            public Rect rect;
            public GUIStyle style;
            public Color color;
            public float value;
            public float min;
            public float max;
        }

        public static readonly List<DrawCall> drawn = new List<DrawCall>();
        public static Color color = Color.white;

        internal static DrawCall record(string kind, string text, Texture texture, Rect rect, GUIStyle style)
        {
            DrawCall call = new DrawCall { kind = kind, text = text, texture = texture, rect = rect, style = style, color = color };
            drawn.Add(call);
            return call;
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            record("button", text, null, position, style);
            return Input.GetKeyDown(KeyCode.Mouse0) && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        }

        /// <summary>
        /// The scaleMode argument is ignored, whereas Unity uses it to fit the image into the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill)
        {
            record("texture", null, image, position, null);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            record("label", text, null, position, style);
        }
    }

    public static class GUILayout
    {
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.record("choice", text, null, new Rect(), style);
            return false;
        }

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        /// <summary>
        /// The option carries no size, so Width and Height have no effect, unlike Unity, where they
        /// set the element's size in the layout.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

        public static void Label(Texture image, params GUILayoutOption[] options)
        {
            GUI.record("texture", null, image, new Rect(), null);
        }

        /// <summary>
        /// The text comes back unchanged, whereas Unity returns it with any typing applied.
        /// </summary>
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.record("field", text, null, new Rect(), style);
            return text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options)
        {
            GUI.DrawCall call = GUI.record("slider", null, null, new Rect(), slider);
            call.value = value;
            call.min = leftValue;
            call.max = rightValue;
            return value;
        }
    }
}

namespace UnityEngine.UI
{
    // Unity's UI package: the scripts name the namespace in a using and call nothing in it
    static class Namespace
    {
    }
}
