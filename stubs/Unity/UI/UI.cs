// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine): graphics that keep color and sprite,
// texts with a preferred size from font size and characters, outlines, fonts and text settings.
// Nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public float lineSpacing;
    }

    public class TextGenerator
    {
        // Half the font size a character, one line per line break.
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            int longest = 0;
            foreach (string line in (str ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
            return longest * settings.fontSize * 0.5f;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings) =>
            (string.IsNullOrEmpty(str) ? 0 : str.Split('\n').Length) * settings.fontSize * 1.15f * Math.Max(1f, settings.lineSpacing);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite;
        public Type type;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public class Text : Graphic
    {
        private static readonly TextGenerator Generator = new TextGenerator();

        public string text = "";
        public Font font;
        public int fontSize = 14;
        public float lineSpacing = 1f;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;

        /// <summary>
        /// Fixed at 1 here. Unity's Text takes it from its canvas's scale factor, and for a
        /// non-dynamic font also from the ratio of fontSize to the font's own size.
        /// </summary>
        public float pixelsPerUnit => 1f;
        public TextGenerator cachedTextGeneratorForLayout => Generator;
        /// <summary>
        /// Ignores extents. Unity sets them as the area the text is generated in.
        /// </summary>
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings { font = font, fontSize = fontSize, lineSpacing = lineSpacing };
        public float preferredHeight => Generator.GetPreferredHeight(text, GetGenerationSettings(Vector2.zero));
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor = Color.black;
    }
}
