// Stand-in for UnityEngine (the Unity engine): IMGUI (GUI, GUILayout, GUIStyle, Event); drawn text is recorded as lines.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }

    public class Event
    {
        static readonly Event cur = new();
        public static Event current => cur;
        public EventType type { get; set; } = EventType.Repaint;
        public Vector2 mousePosition => new(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        public KeyCode keyCode { get; set; }
        public int button { get; set; }
        public bool isMouse => type <= EventType.MouseDrag;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public void Use() { }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
        public Texture2D background { get; set; }
        internal GUIStyleState Copy() => new() { textColor = textColor, background = background };
    }

    public class GUIStyle
    {
        public static GUIStyle none => new();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight; imagePosition = other.imagePosition; contentOffset = other.contentOffset;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            padding = Off(other.padding); margin = Off(other.margin); border = Off(other.border); overflow = Off(other.overflow);
        }
        static RectOffset Off(RectOffset o) => new(o.left, o.right, o.top, o.bottom);
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        public GUIStyleState normal { get; set; } = new();
        public GUIStyleState hover { get; set; } = new();
        public GUIStyleState active { get; set; } = new();
        public GUIStyleState focused { get; set; } = new();
        public GUIStyleState onNormal { get; set; } = new();
        public GUIStyleState onHover { get; set; } = new();
        public GUIStyleState onActive { get; set; } = new();
        public GUIStyleState onFocused { get; set; } = new();
        public RectOffset padding { get; set; } = new();
        public RectOffset margin { get; set; } = new();
        public RectOffset border { get; set; } = new();
        public RectOffset overflow { get; set; } = new();
        public float lineHeight => fontSize > 0 ? fontSize * 1.2f : 16f;
        // A rough size: 0.5 em per character, one line high.
        public Vector2 CalcSize(GUIContent content) { float fs = fontSize > 0 ? fontSize : 13; return new Vector2(GUI.Strip(content?.text ?? "").Length * fs * 0.5f + padding.horizontal, lineHeight + padding.vertical); }
        public float CalcHeight(GUIContent content, float width) => CalcSize(content).y;
    }

    public class GUIContent
    {
        public string text { get; set; }
        public string tooltip { get; set; }
        public Texture image { get; set; }
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public static GUIContent none => new("");
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle label { get; set; } = new() { name = "label", wordWrap = true };
        public GUIStyle button { get; set; } = new() { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle toggle { get; set; } = new() { name = "toggle" };
        public GUIStyle window { get; set; } = new() { name = "window", alignment = TextAnchor.UpperCenter };
        public GUIStyle box { get; set; } = new() { name = "box", alignment = TextAnchor.UpperCenter };
        public GUIStyle textField { get; set; } = new() { name = "textfield" };
        public GUIStyle textArea { get; set; } = new() { name = "textarea", wordWrap = true };
        public GUIStyle horizontalSlider { get; set; } = new() { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb { get; set; } = new() { name = "horizontalsliderthumb" };
        public GUIStyle verticalScrollbar { get; set; } = new() { name = "verticalscrollbar" };
        public GUIStyle scrollView { get; set; } = new() { name = "scrollview" };
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind; internal readonly object value;
        internal GUILayoutOption(string kind, object value) { this.kind = kind; this.value = value; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        static List<string> pending = new(), clicks = new();
        static GUISkin defaultSkin;

        // Host API: the text drawn in the last OnGUI pass, and a click on a button/toggle for the next pass.
        public static List<string> Lines { get; } = new();
        public static void Click(string text) => pending.Add(text);

        internal static void BeginPass() { Lines.Clear(); clicks = pending; pending = new List<string>(); }
        internal static void EndPass() => clicks.Clear();
        internal static void ResetState() { enabled = true; matrix = Matrix4x4.identity; color = backgroundColor = contentColor = Color.white; }
        internal static string Strip(string s) => s == null ? "" : Regex.Replace(s, "<[^<>]*>", "");
        internal static void Draw(string text) { if (!string.IsNullOrEmpty(text)) Lines.Add(text); }
        internal static bool Clicked(string text)
        {
            Draw(text);
            if (!enabled || text == null) return false;
            int i = clicks.FindIndex(c => c == text || c == Strip(text));
            if (i < 0) return false;
            clicks.RemoveAt(i); changed = true;
            return true;
        }

        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get => defaultSkin ??= ScriptableObject.CreateInstance<GUISkin>(); set => defaultSkin = value; }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => Window(id, clientRect, func, text, skin.window);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { Draw(text); func(id); return clientRect; }
        public static void DragWindow(Rect position) { }
        public static void DragWindow() { }
        public static void FocusWindow(int windowID) { }
        public static void BringWindowToFront(int windowID) { }
        public static void Label(Rect position, string text) => Draw(text);
        public static void Label(Rect position, string text, GUIStyle style) => Draw(text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Draw(content?.text);
        public static void Box(Rect position, string text) => Draw(text);
        public static void Box(Rect position, string text, GUIStyle style) => Draw(text);
        public static bool Button(Rect position, string text) => Clicked(text);
        public static bool Button(Rect position, string text, GUIStyle style) => Clicked(text);
        public static bool Toggle(Rect position, bool value, string text) => Clicked(text) ? !value : value;
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Clicked(text) ? !value : value;
        public static string TextField(Rect position, string text) { Draw(text); return text; }
        public static string TextField(Rect position, string text, GUIStyle style) { Draw(text); return text; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new("Width", width);
        public static GUILayoutOption Height(float height) => new("Height", height);
        public static GUILayoutOption MinWidth(float w) => new("MinWidth", w);
        public static GUILayoutOption MaxWidth(float w) => new("MaxWidth", w);
        public static GUILayoutOption MinHeight(float h) => new("MinHeight", h);
        public static GUILayoutOption MaxHeight(float h) => new("MaxHeight", h);
        public static GUILayoutOption ExpandWidth(bool expand) => new("ExpandWidth", expand);
        public static GUILayoutOption ExpandHeight(bool expand) => new("ExpandHeight", expand);

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => GUI.Window(id, screenRect, func, text);
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Window(id, screenRect, func, text, style);
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Draw(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw(text);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw(content?.text);
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) => GUI.Draw(text);
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw(text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Clicked(text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Clicked(text);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.Clicked(content?.text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.Clicked(text) ? !value : value;
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Clicked(text) ? !value : value;
        public static string TextField(string text, params GUILayoutOption[] options) { GUI.Draw(text); return text; }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { GUI.Draw(text); return text; }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Draw(text); return text; }
        public static string TextArea(string text, params GUILayoutOption[] options) { GUI.Draw(text); return text; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw(text);
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw(text);
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
    }
}
