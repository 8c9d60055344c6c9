// Stand-in for Unity's UnityEngine.GUI: the immediate-mode GUI controls placed by rectangle. This
// player has no screen, so nothing is drawn: a button is never pressed, a window runs its contents
// and stays where it was put, and the colours and skin are kept for the scripts that read them.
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
		}

		/// <summary>Never pressed: no one clicks on this player.</summary>
		public static bool Button(Rect position, string text)
		{
			return false;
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
			func(id);
			return clientRect;
		}

		/// <summary>Names the next control; no control takes the focus here, so the name is not kept.</summary>
		public static void SetNextControlName(string name)
		{
		}

		/// <summary>The name of the control that has the keyboard focus: none on this player.</summary>
		public static string GetNameOfFocusedControl()
		{
			return string.Empty;
		}
	}
}
