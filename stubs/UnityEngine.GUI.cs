// Stand-in for Unity's immediate-mode GUI: each OnGUI pass keeps what it drew (kind, text and screen
// rect) in GUI.Drawn for the host to print, and a click that the host gave makes the control whose
// rect holds it answer: a Button returns true, a HorizontalSlider moves to the clicked point.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public enum TextAnchor
    {
        UpperCenter, MiddleCenter
    }

    public enum FontStyle
    {
        Normal, Bold
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new();
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal.textColor = other.normal.textColor;
            fontSize = other.fontSize;
            alignment = other.alignment;
            fontStyle = other.fontStyle;
        }
    }

    public class GUISkin
    {
        public GUIStyle button = new();
        public GUIStyle label = new();
        public GUIStyle box = new();
        public GUIStyle textField = new();
    }

    public class GUIContent
    {
        public string text;
        public Texture image;
        public string tooltip;

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }
    }

    public struct DrawnControl
    {
        public string Kind;
        public string Text;
        public Rect Rect;

        public override string ToString() => Kind + " \"" + Text + "\" " + Rect;
    }

    public static class GUI
    {
        public static GUISkin skin = new();
        public static string tooltip = "";

        /// <summary>What the last pass drew, in screen coordinates.</summary>
        public static List<DrawnControl> Drawn = new();

        private static Vector2? m_click;
        private static readonly Stack<Vector2> m_offsets = new();
        private static Vector2 m_offset;

        internal static void BeginPass(Vector2? click)
        {
            Drawn = new List<DrawnControl>();
            m_click = click;
            m_offsets.Clear();
            m_offset = default;
        }

        private static Rect ToScreen(Rect r) => new Rect(r.x + m_offset.x, r.y + m_offset.y, r.width, r.height);

        private static void Draw(string kind, string text, Rect r) => Drawn.Add(new DrawnControl() { Kind = kind, Text = text, Rect = ToScreen(r) });

        /// <summary>True once for the control whose screen rect holds the click; the click is then used up.</summary>
        private static bool Clicked(Rect r, out float fraction)
        {
            var s = ToScreen(r);
            fraction = 0f;
            if (m_click is not Vector2 c || c.x < s.x || c.x > s.x + s.width || c.y < s.y || c.y > s.y + s.height) return false;
            m_click = null;
            fraction = (c.x - s.x) / s.width;
            return true;
        }

        public static void Label(Rect position, string text) => Draw("Label", text, position);

        public static void Label(Rect position, string text, GUIStyle style) => Draw("Label", text, position);

        public static void Label(Rect position, GUIContent content, GUIStyle style) => Draw("Label", content.text, position);

        public static void Box(Rect position, string text, GUIStyle style) => Draw("Box", text, position);

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Draw("Button", content.text, position);
            return Clicked(position, out _);
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (Clicked(position, out var fraction)) value = leftValue + (rightValue - leftValue) * fraction;
            Draw("Slider", value.ToString(), position);
            return value;
        }

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
        {
            Draw("SelectionGrid", string.Join(" | ", texts), position);
            return selected;
        }

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            Draw("TextField", text, position);
            return text;
        }

        /// <summary>Inside the view, a control at the content rect's corner minus the scroll
        /// position is drawn at the view's corner.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            Draw("ScrollView", "", position);
            m_offsets.Push(m_offset);
            m_offset = new Vector2(m_offset.x + position.x - viewRect.x - scrollPosition.x, m_offset.y + position.y - viewRect.y - scrollPosition.y);
            return scrollPosition;
        }

        public static void EndScrollView() => m_offset = m_offsets.Pop();
    }
}
