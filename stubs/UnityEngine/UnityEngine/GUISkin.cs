// Stand-in for Unity's UnityEngine.GUISkin: the set of styles the GUI controls take, an asset that
// scripts can hold. The styles are plain GUIStyles: nothing is drawn with them.
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's GUISkin, this stub has no font, settings or custom styles, and no GetStyle or
	/// FindStyle to look up a style by name.
	/// </summary>
	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle box = new GUIStyle { name = "box" };
		public GUIStyle label = new GUIStyle { name = "label", wordWrap = true };
		public GUIStyle textField = new GUIStyle { name = "textfield" };
		public GUIStyle textArea = new GUIStyle { name = "textarea", wordWrap = true };
		public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
		public GUIStyle toggle = new GUIStyle { name = "toggle" };
		public GUIStyle window = new GUIStyle { name = "window", alignment = TextAnchor.UpperCenter };
		public GUIStyle horizontalSlider = new GUIStyle { name = "horizontalslider" };
		public GUIStyle horizontalSliderThumb = new GUIStyle { name = "horizontalsliderthumb" };
		public GUIStyle verticalSlider = new GUIStyle { name = "verticalslider" };
		public GUIStyle verticalSliderThumb = new GUIStyle { name = "verticalsliderthumb" };
		public GUIStyle horizontalScrollbar = new GUIStyle { name = "horizontalscrollbar" };
		public GUIStyle horizontalScrollbarThumb = new GUIStyle { name = "horizontalscrollbarthumb" };
		public GUIStyle horizontalScrollbarLeftButton = new GUIStyle { name = "horizontalscrollbarleftbutton" };
		public GUIStyle horizontalScrollbarRightButton = new GUIStyle { name = "horizontalscrollbarrightbutton" };
		public GUIStyle verticalScrollbar = new GUIStyle { name = "verticalscrollbar" };
		public GUIStyle verticalScrollbarThumb = new GUIStyle { name = "verticalscrollbarthumb" };
		public GUIStyle verticalScrollbarUpButton = new GUIStyle { name = "verticalscrollbarupbutton" };
		public GUIStyle verticalScrollbarDownButton = new GUIStyle { name = "verticalscrollbardownbutton" };
		public GUIStyle scrollView = new GUIStyle { name = "scrollview" };
	}
}
