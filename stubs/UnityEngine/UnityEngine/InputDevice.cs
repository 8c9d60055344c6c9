// Part of the Unity stand-in (no Unity type): the player's input device, a person's touches and
// keys. They come as lines of text from UnityPlayer.input, read between frames: one line, one
// action, then one frame runs. Each line is echoed as "> line" when it is carried out:
//   tap NAME         a tap on the button or toggle of that text that the last OnGUI pass drew
//                    (drawn over all else), pressed in the next pass (ImmediateGUI); failing
//                    that, on the active object named NAME, or at the path A/B/C (the end of its
//                    hierarchy path); the last such object in hierarchy order, the one drawn on
//                    top; failing that, the active text that reads NAME, as a button's label
//                    is read. A UI object (under a Canvas, or without a Collider) gets pointer down,
//                    up and click through ExecuteEvents.ExecuteHierarchy, and the event system
//                    has the pointer over an object in that frame. An object with a Collider out
//                    of the UI is touched: the left mouse button goes down at the collider's
//                    centre on Camera.main's screen, and comes up in a second frame.
//   type NAME TEXT   TEXT typed into the OnGUI text field of that name (its control name, or the
//                    label before it) in the next pass, Return ending the edit; failing that,
//                    into the InputField on NAME in place of its text, then its end of edit.
//   key KEYCODE      the key is down for one frame.
//   wait N           N frames pass.
//   pause SECONDS    the app goes to the background (OnApplicationPause(true)) while that many
//                    seconds of the device's clock pass, then comes back (OnApplicationPause(false)).
//   screen           prints every active Canvas, in hierarchy order (the scenes in load order,
//                    the objects kept with DontDestroyOnLoad last): its object's name, then
//                    indented its active texts in quotes and its active buttons' names in
//                    brackets, in hierarchy order; what lies under a nested active Canvas is
//                    printed under that Canvas's own heading. Then what the last OnGUI pass
//                    drew, under the name of each object whose script drew it.
// A tap or type whose object is not there yet waits for it, frames running, up to 600 frames;
// then it is given up with an error line. A line that cannot be read is reported and skipped.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	internal static class InputDevice
	{
		/// <summary>Frames that a tap or type waits for its object before it is given up.</summary>
		const int kWaitFrames = 600;

		static string sWaitingLine;
		static int sWaitedFrames;
		static int sFramesLeft;
		static int sPointerOverUIFrame = int.MinValue;

		/// <summary>Whether a UI tap has the pointer over an object in this frame.</summary>
		internal static bool pointerOverUI
		{
			get { return Time.frameCount == sPointerOverUIFrame; }
		}

		internal static void Reset()
		{
			UnityPlayer.input = null;
			sWaitingLine = null;
			sWaitedFrames = sFramesLeft = 0;
			sPointerOverUIFrame = int.MinValue;
			Input.Reset();
		}

		/// <summary>Carries out the next line before a frame, once the last line's frames have run.</summary>
		internal static void BeforeFrame()
		{
			if (sFramesLeft > 0)
			{
				sFramesLeft--;
				return;
			}

			while (true)
			{
				string line = sWaitingLine ?? ReadLine();
				if (line == null || CarryOut(line))
					return;
			}
		}

		static string ReadLine()
		{
			while (UnityPlayer.input != null)
			{
				string line = UnityPlayer.input.ReadLine();
				if (line == null)
				{
					UnityPlayer.input = null;
				}
				else if (line.Trim().Length > 0)
				{
					Console.Out.WriteLine("> " + line.Trim());
					return line.Trim();
				}
			}
			return null;
		}

		static void Error(string message)
		{
			Console.Out.WriteLine("Error: " + message);
		}

		/// <summary>Returns true when a frame is to run for the line, false when it is skipped.</summary>
		static bool CarryOut(string line)
		{
			string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
			switch (words[0])
			{
				case "tap":
					if (rest.Length > 0)
						return WithObject(line, rest, Tap, () => ImmediateGUI.Tap(rest));
					break;
				case "type":
					string[] field = rest.Split(new[] { ' ' }, 2);
					string typed = field.Length > 1 ? field[1] : string.Empty;
					if (rest.Length > 0)
						return WithObject(line, field[0], go => Type(go, typed), () => ImmediateGUI.Type(field[0], typed));
					break;
				case "key":
					KeyCode key;
					if (Enum.TryParse(rest, true, out key) && Enum.IsDefined(typeof(KeyCode), key))
					{
						Input.PressKey(key);
						return true;
					}
					break;
				case "wait":
					int frames;
					if (int.TryParse(rest, out frames) && frames >= 0)
					{
						sFramesLeft = Math.Max(0, frames - 1);
						return frames > 0;
					}
					break;
				case "pause":
					double seconds;
					if (double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds) && seconds >= 0)
					{
						UnityPlayer.Pause(true);
						Time.sRealtime += seconds;
						UnityPlayer.Pause(false);
						return true;
					}
					break;
				case "screen":
					if (rest.Length == 0)
					{
						PrintScreen();
						return true;
					}
					break;
			}

			Error("cannot read the line: " + line);
			return false;
		}

		/// <summary>Acts on the object at the path, or waits a frame for it to appear.</summary>
		static bool WithObject(string line, string path, Func<GameObject, bool> act, Func<bool> actOnGUI)
		{
			// The immediate-mode GUI is drawn over everything else: its controls are found first.
			if (actOnGUI())
			{
				sWaitingLine = null;
				sWaitedFrames = 0;
				return true;
			}
			GameObject go = FindActive(path);
			if (go == null && ++sWaitedFrames < kWaitFrames)
			{
				sWaitingLine = line;
				return true;
			}

			sWaitingLine = null;
			sWaitedFrames = 0;
			if (go != null)
				return act(go);

			Error(line + ": no active object " + path + " after " + kWaitFrames + " frames");
			return false;
		}

		static GameObject FindActive(string path)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			GameObject found = null;
			foreach (GameObject go in UnityPlayer.EnumerateGameObjects(false))
			{
				if (go.name == name && ("/" + PathOf(go.transform)).EndsWith("/" + path, StringComparison.Ordinal))
					found = go;
			}
			if (found != null)
				return found;

			// A button is also known by the label it shows, as a person reads it.
			foreach (GameObject go in UnityPlayer.EnumerateGameObjects(false))
			{
				Text text = go.GetComponent<Text>();
				if (text != null && text.enabled && text.text == path)
					found = go;
			}
			return found;
		}

		static string PathOf(Transform t)
		{
			return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
		}

		static bool Tap(GameObject go)
		{
			EventSystem system = EventSystem.current;
			PointerEventData data = new PointerEventData(system);
			Collider collider = go.GetComponent<Collider>();
			bool world = collider != null && go.GetComponentInParent<Canvas>() == null;
			Camera camera = Camera.main;
			if (world && camera == null)
			{
				Error("tap " + go.name + ": no main camera sees it");
				return false;
			}

			// A press leaves the selection to the object pressed, as the event system's input module does.
			if (system != null && ExecuteEvents.GetEventHandler<ISelectHandler>(world ? null : go) != system.currentSelectedGameObject)
				system.SetSelectedGameObject(null, data);

			if (world)
			{
				Input.PressMouse(camera.WorldToScreenPoint(collider.bounds.center));
				sFramesLeft = 1;
				return true;
			}

			sPointerOverUIFrame = Time.frameCount + 1;
			ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
			return true;
		}

		static bool Type(GameObject go, string text)
		{
			InputField field = go.GetComponent<InputField>();
			if (field == null)
			{
				Error("type " + go.name + ": it has no InputField");
				return false;
			}

			field.Type(text);
			return true;
		}

		#region Screen
		static void PrintScreen()
		{
			foreach (GameObject go in UnityPlayer.EnumerateGameObjects(false))
			{
				if (IsCanvas(go))
				{
					Console.Out.WriteLine(go.name);
					PrintContent(go);
				}
			}
			ImmediateGUI.Print(Console.Out);
		}

		static bool IsCanvas(GameObject go)
		{
			Canvas canvas = go.GetComponent<Canvas>();
			return canvas != null && canvas.enabled;
		}

		static void PrintContent(GameObject go)
		{
			Text text = go.GetComponent<Text>();
			if (text != null && text.isActiveAndEnabled && text.text.Length > 0)
				Console.Out.WriteLine("  \"" + text.text.Replace("\n", "\\n") + "\"");

			Selectable selectable = go.GetComponent<Selectable>();
			if ((selectable != null && selectable.isActiveAndEnabled) || ExecuteEvents.CanHandleEvent<IPointerClickHandler>(go))
				Console.Out.WriteLine("  [" + go.name + "]");

			Transform t = go.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				GameObject child = t.GetChild(i).gameObject;
				if (child.activeInHierarchy && !IsCanvas(child))
					PrintContent(child);
			}
		}
		#endregion
	}
}
