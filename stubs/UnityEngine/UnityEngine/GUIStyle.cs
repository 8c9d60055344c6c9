// Stand-in for Unity's UnityEngine.GUIStyle: how a GUI control looks (background, border, text
// alignment, wrapping, clipping, font size, fixed height). The settings are held; no font is
// loaded, so CalcSize measures the text in a fixed-width face: each character half the font size
// wide and each line 1.25 times it tall.
using System;

namespace UnityEngine
{
	[Serializable]
	public class GUIStyle
	{
		/// <summary>The font size of a style that sets none.</summary>
		const int DefaultFontSize = 12;

		public string name = string.Empty;
		public GUIStyleState normal = new GUIStyleState();
		public RectOffset border = new RectOffset();
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public bool wordWrap;
		public TextClipping clipping = TextClipping.Overflow;
		public float fixedHeight;
		public int fontSize;

		public GUIStyle()
		{
		}

		/// <summary>A copy of the other style, which the copy's changes leave alone.</summary>
		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = new GUIStyleState { background = other.normal.background };
			border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			clipping = other.clipping;
			fixedHeight = other.fixedHeight;
			fontSize = other.fontSize;
		}

		/// <summary>
		/// The size the content takes unwrapped: the longest line's width by the lines' height, or
		/// the fixed height where the style sets one.
		/// </summary>
		public Vector2 CalcSize(GUIContent content)
		{
			string text = content == null || content.text == null ? string.Empty : content.text;
			string[] lines = text.Split('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = Math.Max(longest, line.TrimEnd('\r').Length);

			float size = fontSize > 0 ? fontSize : DefaultFontSize;
			float height = fixedHeight > 0f ? fixedHeight : lines.Length * size * 1.25f;
			return new Vector2(longest * size * 0.5f, height);
		}
	}
}
