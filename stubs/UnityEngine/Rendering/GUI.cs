// Part of the stand-in for the Unity engine (see README.md): the immediate-mode GUI draws nothing. The host calls OnGUI once a
// frame; a button answers true, and a toggle the flipped value, when whoever drives the loop clicked its label for that pass
// (PlayerLoopHost.ClickGUI); other controls hand back the value they were given.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
        }

        // No font is loaded: the size is worked out from the text with a fixed advance per character.
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13f;
            string[] lines = (content != null && content.text != null ? content.text : string.Empty).Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
            return new Vector2(longest * size * 0.5f, lines.Length * size * 1.2f);
        }
    }

    public class GUIContent
    {
        public string text = string.Empty;

        public static GUIContent none { get { return new GUIContent(string.Empty); } }

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle textField = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public static class GUI
    {
        private static GUISkin currentSkin;

        public static GUISkin skin
        {
            get
            {
                if (currentSkin == null) currentSkin = ScriptableObject.CreateInstance<GUISkin>();
                return currentSkin;
            }
            set { currentSkin = value; }
        }

        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        // the labels clicked for the next OnGUI pass; each answers the first control with that label
        internal static readonly List<string> s_Clicks = new List<string>();

        internal static bool Clicked(string label)
        {
            return s_Clicks.Remove(label);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return Clicked(text);
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// The size or flag given is dropped and the option carries nothing, where Unity's records
        /// it for the layout pass; nothing here is laid out, so no control reads it.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void Box(string text, params GUILayoutOption[] options)
        {
        }

        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUI.Clicked(text);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Clicked(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.Clicked(text) != value;
        }

        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options)
        {
            return GUI.Clicked(content.text) != value;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return text;
        }

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            return text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return value;
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            return selected;
        }

        public static void Space(float pixels)
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// The rectangle always sits at the origin with the size CalcSize estimates, where Unity
        /// hands back a place inside the current layout group.
        /// </summary>
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            Vector2 size = style.CalcSize(content);
            return new Rect(0f, 0f, size.x, size.y);
        }
    }

    public static class GUIUtility
    {
        // No control is ever grabbed: there is no mouse.
        public static int hotControl;

        // The clipboard of the stand-in player, kept in the process.
        public static string systemCopyBuffer = string.Empty;
    }
}
