// Stand-in for Unity's UnityEngine.GUI: the immediate-mode GUI controls placed by rectangle. This
// player has no screen: labels and buttons are noted for the input device (ImmediateGUI), which
// prints them and presses a button that a tap names; a window runs its contents under its title
// and stays where it was put; the keyboard focus is on the text field typed into last; the
// colours and skin are kept for the scripts that read them.
namespace UnityEngine
{
	public static class GUI
	{
		/// <summary>The contents of a window, given the window's id.</summary>
		public delegate void WindowFunction(int id);

		static GUISkin sSkin;

		/// <summary>The tint of everything drawn after it is set.</summary>
		public static Color color { get; set; } = Color.white;

		/// <summary>The tint of the text and images drawn after it is set.</summary>
		public static Color contentColor { get; set; } = Color.white;

		/// <summary>The skin the controls take their styles from; a new default skin until one is set.</summary>
		public static GUISkin skin
		{
			get
			{
				if (sSkin == null)
					sSkin = ScriptableObject.CreateInstance<GUISkin>();
				return sSkin;
			}
			set { sSkin = value; }
		}

		public static void Label(Rect position, string text)
		{
			ImmediateGUI.Label(text);
		}

		/// <summary>True in the pass after a tap on its text.</summary>
		public static bool Button(Rect position, string text)
		{
			return ImmediateGUI.Button(text);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
		}

		/// <summary>
		/// Runs the window's contents, as Unity does on each GUI pass, and returns its rectangle:
		/// no one drags it.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			ImmediateGUI.BeginWindow(text);
			try
			{
				func(id);
			}
			finally
			{
				ImmediateGUI.EndWindow();
			}
			return clientRect;
		}

		/// <summary>Names the next control, so that it can take the keyboard focus by that name.</summary>
		public static void SetNextControlName(string name)
		{
			ImmediateGUI.SetNextControlName(name);
		}

		/// <summary>The name of the control that has the keyboard focus: the text field typed into last.</summary>
		public static string GetNameOfFocusedControl()
		{
			return ImmediateGUI.focused;
		}
	}
}
