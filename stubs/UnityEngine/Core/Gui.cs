// Stand-in for UnityEngine (the Unity engine): IMGUI (GUI, GUILayout, GUIStyle, Event); drawn text is recorded as lines.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8 }

    // One pass per frame, so the current event is always a repaint.
    public class Event
    {
        public static Event current { get; } = new();
        public EventType type => EventType.Repaint;
        public Vector2 mousePosition => new(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            onNormal = new GUIStyleState { textColor = other.onNormal.textColor, background = other.onNormal.background };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public GUIStyleState normal { get; set; } = new();
        public GUIStyleState onNormal { get; set; } = new();
        public RectOffset padding { get; set; } = new();
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new() { wordWrap = true };
        public GUIStyle button { get; set; } = new() { alignment = TextAnchor.MiddleCenter };
        public GUIStyle window { get; set; } = new() { alignment = TextAnchor.UpperCenter };
        public GUIStyle box { get; set; } = new() { alignment = TextAnchor.UpperCenter };
    }

    // Layout options are accepted and ignored: nothing is laid out.
    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        static List<string> pending = new(), clicks = new();
        static GUISkin defaultSkin;

        // Host API: the text drawn in the last OnGUI pass, a click on a button/toggle for the next pass, and the
        // clicks of the last pass that no enabled button took.
        public static List<string> Lines { get; } = new();
        public static void Click(string text) => pending.Add(text);
        public static List<string> Missed { get; private set; } = new();

        internal static void BeginPass() { Lines.Clear(); clicks = pending; pending = new List<string>(); }
        internal static void EndPass() { Missed = clicks; clicks = new List<string>(); }
        internal static void ResetState() { enabled = true; matrix = Matrix4x4.identity; }
        internal static string Strip(string s) => s == null ? "" : Regex.Replace(s, "<[^<>]*>", "");
        // A label (tags stripped) is clicked by its whole text, its first line or the first words of that line.
        internal static bool Labels(string label, string text)
        {
            string bare = Strip(label).Trim(), first = bare.Split('\n')[0].Trim();
            return bare == text || first == text || first.StartsWith(text + " ");
        }
        internal static void Draw(string text) { if (!string.IsNullOrEmpty(text)) Lines.Add(text); }
        // A button (or toggle) drawn with the text the host clicked (or its first line) answers true once; a disabled one never does.
        internal static bool Clicked(string text)
        {
            Draw(text);
            if (!enabled || text == null) return false;
            // "Chapéu (nova)" is also clicked by "Chapéu".
            int i = clicks.FindIndex(c => c == text || Labels(text, c));
            if (i < 0) return false;
            clicks.RemoveAt(i);
            return true;
        }

        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin => defaultSkin ??= ScriptableObject.CreateInstance<GUISkin>();

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { Draw(text); func(id); return clientRect; }
        public static void DragWindow(Rect position) { }
        public static void Label(Rect position, string text, GUIStyle style) => Draw(text);
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new();
        public static GUILayoutOption Height(float height) => new();
        public static GUILayoutOption ExpandWidth(bool expand) => new();
        public static GUILayoutOption ExpandHeight(bool expand) => new();

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Window(id, screenRect, func, text, style);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw(text);
        public static void Box(string text, params GUILayoutOption[] options) => GUI.Draw(text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Clicked(text);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Clicked(text) ? !value : value;
        public static string TextField(string text, params GUILayoutOption[] options) { GUI.Draw(text); return text; }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }
}
