// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine): GUI, GUILayout and their
// styles. Nothing is rendered: GUILayout records what is drawn, one line per row, so the host can
// print it, and hands back the player's input for the frame (a click, typed text, a dragged slider).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>
        /// What the last frame drew, one line per row.
        /// </summary>
        public static List<string> Drawn { get; private set; } = new List<string>();

        private static List<string> drawing = new List<string>();
        private static bool horizontal;
        private static bool newRow = true;
        private static string clicked;
        private static readonly Dictionary<int, string> typed = new Dictionary<int, string>();
        private static readonly Dictionary<int, float> dragged = new Dictionary<int, float>();
        internal static int textFields;
        internal static int sliders;

        /// <summary>
        /// The player clicks the button with this label in the next frame.
        /// </summary>
        public static void Click(string label) => clicked = label;

        /// <summary>
        /// The player types text into the n-th text field (from 1) in the next frame.
        /// </summary>
        public static void Type(int field, string text) => typed[field] = text;

        /// <summary>
        /// The player drags the n-th slider (from 1) to a value in the next frame.
        /// </summary>
        public static void Drag(int slider, float value) => dragged[slider] = value;

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Draw("== " + text + " ==");
            func(id);
            return clientRect;
        }

        internal static void BeginFrame()
        {
            drawing = new List<string>();
            textFields = 0;
            sliders = 0;
        }

        internal static void EndFrame()
        {
            Drawn = drawing;
            clicked = null;
            typed.Clear();
            dragged.Clear();
        }

        internal static void Draw(string item)
        {
            if (horizontal && !newRow)
            {
                drawing[^1] += " " + item;
            }
            else
            {
                drawing.Add(item);
            }
            newRow = !horizontal;
        }

        internal static void Horizontal(bool begin)
        {
            horizontal = begin;
            newRow = true;
        }

        internal static bool Clicked(string label) => clicked == label;

        internal static string Typed(int field, string text) => typed.TryGetValue(field, out string t) ? t : text;

        internal static float Dragged(int slider, float value) => dragged.TryGetValue(slider, out float v) ? v : value;
    }

    public static class GUILayout
    {
        public static void BeginHorizontal(params GUILayoutOption[] options) => GUI.Horizontal(true);
        public static void EndHorizontal() => GUI.Horizontal(false);

        public static void Space(float pixels)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw(text);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Draw("[" + text + "]");
            return GUI.Clicked(text);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            text = GUI.Typed(++GUI.textFields, text);
            GUI.Draw("|" + text + "|");
            return text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            value = Math.Clamp(GUI.Dragged(++GUI.sliders, value), leftValue, rightValue);
            GUI.Draw("<" + value.ToString(CultureInfo.InvariantCulture) + ">");
            return value;
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption();
    }

    public sealed class GUILayoutOption
    {
    }

    public sealed class GUISkin
    {
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
    }

    public sealed class GUIStyle
    {
        public string name { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public RectOffset padding { get; set; }

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            padding = other.padding;
        }
    }

    public sealed class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom)
        {
        }
    }

    public enum FontStyle
    {
        Bold
    }

    public enum TextAnchor
    {
        MiddleCenter
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public static class Screen
    {
        public static int width => 1920;
    }
}
