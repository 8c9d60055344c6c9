// Stand-in for Unity's UnityEngine.GUILayout: the immediate-mode GUI controls placed by automatic
// layout. Nothing is laid out: labels, buttons, toggles, text fields and grids are noted for the
// input device (ImmediateGUI), a horizontal group as one row; a tap presses a button, switches a
// toggle or picks a grid's entry in the next pass, and a text field gives back what was typed
// into it; sliders give back the value they are shown, and scroll views stay where they are.
namespace UnityEngine
{
	public static class GUILayout
	{
		#region Options
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption(GUILayoutOption.Type.Width, width);
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption(GUILayoutOption.Type.Height, height);
		}

		public static GUILayoutOption ExpandWidth(bool expand)
		{
			return new GUILayoutOption(GUILayoutOption.Type.ExpandWidth, expand);
		}
		#endregion

		#region Groups
		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
			ImmediateGUI.BeginHorizontal();
		}

		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
		{
			ImmediateGUI.BeginHorizontal();
		}

		public static void EndHorizontal()
		{
			ImmediateGUI.EndHorizontal();
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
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

		public static void Space(float pixels)
		{
		}

		public static void FlexibleSpace()
		{
		}
		#endregion

		#region Controls
		public static void Label(string text, params GUILayoutOption[] options)
		{
			ImmediateGUI.Label(text);
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			ImmediateGUI.Label(text);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return ImmediateGUI.Button(text);
		}

		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return ImmediateGUI.Button(text);
		}

		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			return ImmediateGUI.Button(content.text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return ImmediateGUI.Toggle(value, text);
		}

		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return ImmediateGUI.Toggle(value, text);
		}

		public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			return ImmediateGUI.Toggle(value, content.text);
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return ImmediateGUI.TextField(text);
		}

		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return ImmediateGUI.TextField(text);
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return value;
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
		{
			return ImmediateGUI.SelectionGrid(selected, texts);
		}
		#endregion
	}
}
