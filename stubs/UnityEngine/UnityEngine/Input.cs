// Stand-in for Unity's UnityEngine.Input: the keyboard, mouse and buttons. The player runs
// without a person at it: no key or button is ever down and the mouse stays at the bottom left.
namespace UnityEngine
{
	public static class Input
	{
		/// <summary>In pixels from the bottom left of the screen.</summary>
		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		public static bool GetKey(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static bool GetMouseButton(int button)
		{
			return false;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return false;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return false;
		}

		public static bool GetButtonDown(string buttonName)
		{
			return false;
		}

		public static bool GetButtonUp(string buttonName)
		{
			return false;
		}
	}
}
