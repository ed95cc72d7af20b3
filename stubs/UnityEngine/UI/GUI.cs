// Stand-in for Unity's immediate-mode GUI types GUIContent, GUI.skin, GUISkin and GUIStyle: only label measuring,
// with a fixed-width stand-in font (7 pixels a character, 16 pixels a line).
namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public GUIContent() : this(string.Empty) { }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public Vector2 CalcSize(GUIContent content) => new Vector2(7f * (content?.text?.Length ?? 0), 16f);
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
    }
}
