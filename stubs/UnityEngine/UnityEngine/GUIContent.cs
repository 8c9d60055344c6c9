// Stand-in for Unity's UnityEngine.GUIContent: what a GUI control shows, its text and the tooltip
// for it.
namespace UnityEngine
{
	public class GUIContent
	{
		public string text;
		public string tooltip;

		public GUIContent() : this(string.Empty, string.Empty)
		{
		}

		public GUIContent(string text) : this(text, string.Empty)
		{
		}

		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}
	}
}
