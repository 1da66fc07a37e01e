// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUIStyle, GUIStyleState, GUISkin,
// Font, Texture2D, Event): nothing is rendered; each pass records the controls it draws, with
// their screen rects and the text they show, and controls answer the host's mouse and key events.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Repaint, Used }
    public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }
    public enum TextClipping { Overflow, Clip }
    public enum FontStyle { Normal, Bold }
    public enum ScaleMode { StretchToFill }
    public enum TextureFormat { RGBA32 }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public char character { get; set; }
        public KeyCode keyCode { get; set; }
        public void Use() { type = EventType.Used; }
    }

    public class Font : Object { }
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public static GUIStyle none { get; } = new GUIStyle();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public RectOffset padding { get; set; }
        public RectOffset border { get; set; }
        public FontStyle fontStyle { get; set; }
        public float fixedWidth { get; set; }
        public Font font { get; set; }
    }

    public class GUISkin
    {
        public Font font { get; set; }
    }

    public static class GUI
    {
        /// <summary>Stand-in only: a control drawn by the last pass, its rect on screen and the text it shows.</summary>
        public class Control
        {
            public string kind, text, name;
            public Rect rect;
        }

        /// <summary>Stand-in only: what the last OnGUI pass drew.</summary>
        public static readonly List<Control> drawn = new List<Control>();
        private static readonly Stack<(Vector2, Rect)> views = new Stack<(Vector2, Rect)>();
        private static Vector2 offset;
        private static Rect clip;
        private static string nextName;
        private static int fieldIndex, focusedField = -1;

        public static Color color { get; set; }
        public static Color backgroundColor { get; set; }
        public static Color contentColor { get; set; }
        public static bool enabled { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static int depth { get; set; }
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>Rich text as plain text: the tags dropped.</summary>
        internal static string Plain(string text) { return Regex.Replace(text, "</?(color|b|i|size)(=[^>]*)?>", ""); }

        internal static void BeginPass()
        {
            drawn.Clear();
            views.Clear();
            offset = Vector2.zero;
            clip = new Rect(0, 0, Screen.width, Screen.height);
            fieldIndex = 0;
            if (Event.current.type == EventType.MouseDown) focusedField = -1;
        }

        /// <summary>Records the control; returns its rect on screen clipped by the scroll view, or an empty rect when hidden.</summary>
        private static Rect Draw(string kind, Rect r, string text, GUIStyle style)
        {
            float x = Math.Max(r.x + offset.x, clip.x), y = Math.Max(r.y + offset.y, clip.y);
            Rect seen = new Rect(x, y, Math.Min(r.xMax + offset.x, clip.xMax) - x, Math.Min(r.yMax + offset.y, clip.yMax) - y);
            if (seen.width <= 0 || seen.height <= 0) seen = new Rect();
            else drawn.Add(new Control { kind = kind, rect = seen, text = style != null && style.richText ? Plain(text) : text, name = nextName });
            nextName = null;
            return seen;
        }

        private static bool Clicked(Rect seen)
        {
            return Event.current.type == EventType.MouseDown && seen.Contains(Event.current.mousePosition);
        }

        public static void SetNextControlName(string name) { nextName = name; }

        public static void Label(Rect position, string text, GUIStyle style) { Draw("Label", position, text, style); }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }

        /// <summary>True, and the event used, on a mouse press inside it.</summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            if (!Clicked(Draw("Button", position, text, style))) return false;
            Event.current.Use();
            return true;
        }

        /// <summary>A press inside takes the focus; while focused, a key adds its character or Backspace removes one.</summary>
        public static string TextField(Rect position, string text, GUIStyle style)
        {
            int id = fieldIndex++;
            Event e = Event.current;
            if (e.type == EventType.KeyDown && focusedField == id)
            {
                if (e.keyCode == KeyCode.Backspace) text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                else if (e.character != '\0') text += e.character;
                e.Use();
            }
            if (Clicked(Draw("TextField", position, text, null)))
            {
                focusedField = id;
                e.Use();
            }
            return text;
        }

        /// <summary>Offsets and clips what is drawn until EndScrollView by the viewport and the scroll position.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal,
                                              bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            views.Push((offset, clip));
            clip = Draw("ScrollView", position, "", null);
            offset = new Vector2(offset.x + position.x - scrollPosition.x, offset.y + position.y - scrollPosition.y);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            (offset, clip) = views.Pop();
        }
    }
}
