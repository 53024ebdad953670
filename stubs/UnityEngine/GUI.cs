// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, Gizmos) and the old
// GUIText/GUITexture components. Nothing is drawn: the controls drawn in a frame's OnGUI are recorded
// for the host (EngineHost.GuiControls), and a button the host clicked, or a text field it typed into,
// answers so in the next frame's OnGUI. Styles and components keep their values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public int fontSize { get; set; }

        public bool wordWrap { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle();

        public GUIStyle button { get; set; } = new GUIStyle();

        public GUIStyle label { get; set; } = new GUIStyle();

        public GUIStyle textArea { get; set; } = new GUIStyle();

        public GUIStyle textField { get; set; } = new GUIStyle();

        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle();

        public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle();

        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();

        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        public static Color color { get; set; } = Color.white;

        public static Color backgroundColor { get; set; } = Color.white;

        // The controls drawn since the last OnGUI pass and those of the last pass (kind, text); the
        // clicks and typing the host asked for the next pass.
        internal static List<(string kind, string text)> drawn = new List<(string, string)>(), shown = drawn;
        internal static readonly List<string> clicks = new List<string>();
        internal static readonly Dictionary<string, string> typed = new Dictionary<string, string>();

        public static void Box(Rect position, string text) => drawn.Add(("Box", text));

        public static bool Button(Rect position, string text) => Press(text);

        /// <summary>A button, pressed (once) when the host clicked its label.</summary>
        internal static bool Press(string text)
        {
            drawn.Add(("Button", text));
            return clicks.Remove(text);
        }

        /// <summary>A text field: the text the host typed into it, else its own.</summary>
        internal static string Field(string text)
        {
            drawn.Add(("TextField", text));
            return text != null && typed.Remove(text, out string value) ? value : text;
        }

        /// <summary>Ends an OnGUI pass: what it drew is shown to the host; clicks and typing it didn't use
        /// are dropped.</summary>
        internal static void EndFrame()
        {
            shown = drawn;
            drawn = new List<(string, string)>();
            clicks.Clear();
            typed.Clear();
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => scrollPosition;

        public static void EndScrollView()
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Press(text);

        public static void Label(string text, params GUILayoutOption[] options) => GUI.drawn.Add(("Label", text));

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(text);

        public static string TextField(string text, params GUILayoutOption[] options) => GUI.Field(text);

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            GUI.drawn.Add(("TextArea", text));
            return text;
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public sealed class GUIText : Behaviour
    {
        public string text { get; set; } = "";

        public Material material { get; set; } = new Material();
    }

    public sealed class GUITexture : Behaviour
    {
        public Texture texture { get; set; }

        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        public Rect pixelInset { get; set; }
    }
}
