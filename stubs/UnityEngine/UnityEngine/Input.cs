// Stand-in for Unity's UnityEngine.Input: the keyboard, mouse and buttons, fed by the player's
// input device (UnityPlayer.input: lines of text read between frames). A tap on an object in the
// world puts the mouse at the object's place on the screen and holds the left button down for
// that one frame; it is released in the next. A key line holds its key down for one frame. The
// mouse stays where it was last pressed (at first the bottom left of the screen). The virtual
// buttons are Unity's default ones that the scripts name: Submit is Return, Cancel is Escape,
// Fire1 the left mouse button.
namespace UnityEngine
{
	public static class Input
	{
		static Vector3 sMousePosition;
		static int sMouseDownFrame = int.MinValue;
		static int sKeyFrame = int.MinValue;
		static KeyCode sKey;

		/// <summary>In pixels from the bottom left of the screen.</summary>
		public static Vector3 mousePosition
		{
			get { return sMousePosition; }
		}

		/// <summary>The device presses the left button at the screen point for the next frame.</summary>
		internal static void PressMouse(Vector3 position)
		{
			sMousePosition = position;
			sMouseDownFrame = Time.frameCount + 1;
		}

		/// <summary>The device holds the key down for the next frame.</summary>
		internal static void PressKey(KeyCode key)
		{
			sKey = key;
			sKeyFrame = Time.frameCount + 1;
		}

		internal static void Reset()
		{
			sMousePosition = Vector3.zero;
			sMouseDownFrame = sKeyFrame = int.MinValue;
		}

		/// <summary>Held down: a key is held for the one frame it goes down in.</summary>
		public static bool GetKey(KeyCode key)
		{
			return GetKeyDown(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return key == sKey && Time.frameCount == sKeyFrame;
		}

		/// <summary>Held down: the left button is held for the one frame it goes down in.</summary>
		public static bool GetMouseButton(int button)
		{
			return GetMouseButtonDown(button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && Time.frameCount == sMouseDownFrame;
		}

		/// <summary>The left button comes up in the frame after the one it went down in.</summary>
		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && Time.frameCount == sMouseDownFrame + 1;
		}

		public static bool GetButtonDown(string buttonName)
		{
			return IsButtonDown(buttonName, Time.frameCount);
		}

		/// <summary>A virtual button comes up in the frame after the one it went down in.</summary>
		public static bool GetButtonUp(string buttonName)
		{
			return IsButtonDown(buttonName, Time.frameCount - 1);
		}

		static bool IsButtonDown(string buttonName, int frame)
		{
			switch (buttonName)
			{
				case "Submit":
					return sKey == KeyCode.Return && frame == sKeyFrame;
				case "Cancel":
					return sKey == KeyCode.Escape && frame == sKeyFrame;
				case "Fire1":
					return frame == sMouseDownFrame;
			}
			return false;
		}
	}
}
