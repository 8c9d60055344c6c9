// Part of the Unity stand-in (no Unity type): the immediate-mode GUI's pass and what it drew, the
// renderer's and the person's part of IMGUI. Once a frame, after LateUpdate, the player calls
// OnGUI on the scripts (one pass, the current Event its kind). Each label, button, toggle and
// text field that GUI and GUILayout draw is noted under the game object whose script drew it (or
// the title of the window it lies in), a horizontal group on one row; the input device reads the
// last pass:
//   - screen prints it: a label in quotes, a button in brackets, a toggle as [x] or [ ] before
//     its text, a text field as <NAME: text> (NAME: the control's name, or the label before it);
//   - a tap on the text of a button or toggle makes it pressed in the next pass (a button
//     returns true, a toggle its other value, a selection grid that entry);
//   - a type into a text field (by its NAME) gives it the keyboard focus and the text in the next
//     pass, and ends the edit with the Return key, a KeyDown event of the pass after.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	internal static class ImmediateGUI
	{
		enum Kind { Label, Button, Toggle, Field }

		class Control
		{
			public string heading;
			public int row;
			public Kind kind;
			public string text;
			public string name;
			public bool isOn;
		}

		static List<Control> sDrawn = new List<Control>();
		static List<Control> sLastDrawn = new List<Control>();
		static readonly List<string> sTaps = new List<string>();
		static readonly Dictionary<string, string> sTypes = new Dictionary<string, string>();
		static string sHeading;
		static string sWindow;
		static string sNextControlName;
		static string sFocused = string.Empty;
		static bool sReturnPending;
		static int sRow;
		static int sHorizontal;

		/// <summary>The name of the control that has the keyboard focus; empty for none.</summary>
		internal static string focused
		{
			get { return sFocused; }
		}

		internal static void Reset()
		{
			sDrawn.Clear();
			sLastDrawn.Clear();
			sTaps.Clear();
			sTypes.Clear();
			sFocused = string.Empty;
			sReturnPending = false;
			Event.current = null;
		}

		#region The pass
		/// <summary>Starts the frame's pass: a key event when an edit ends, else a repaint.</summary>
		internal static void BeginPass()
		{
			sDrawn = new List<Control>();
			sHorizontal = 0;
			Event.current = sReturnPending ? new Event { type = EventType.KeyDown, keyCode = KeyCode.Return } : new Event { type = EventType.Repaint };
			sReturnPending = false;
		}

		internal static void BeginScript(MonoBehaviour script)
		{
			sHeading = script.gameObject.name;
			sWindow = sNextControlName = null;
			sHorizontal = 0;
		}

		internal static void EndPass()
		{
			sHeading = sWindow = null;
			sLastDrawn = sDrawn;
			sTaps.Clear();
			Event.current = null;
		}

		internal static void BeginWindow(string title)
		{
			sWindow = title;
			sRow++;
		}

		internal static void EndWindow()
		{
			sWindow = null;
			sRow++;
		}

		internal static void BeginHorizontal()
		{
			if (sHorizontal++ == 0)
				sRow++;
		}

		internal static void EndHorizontal()
		{
			if (sHorizontal > 0 && --sHorizontal == 0)
				sRow++;
		}

		internal static void SetNextControlName(string name)
		{
			sNextControlName = name;
		}

		static Control Draw(Kind kind, string text)
		{
			Control control = new Control { heading = sWindow ?? sHeading, row = sHorizontal > 0 ? sRow : ++sRow, kind = kind, text = text ?? string.Empty };
			if (sHeading != null)
				sDrawn.Add(control);
			return control;
		}

		internal static void Label(string text)
		{
			if (!string.IsNullOrEmpty(text))
				Draw(Kind.Label, text);
		}

		/// <summary>True when the button was tapped since the last pass.</summary>
		internal static bool Button(string text)
		{
			Draw(Kind.Button, text);
			return sTaps.Remove(text ?? string.Empty);
		}

		/// <summary>The toggle's value: the other one when it was tapped.</summary>
		internal static bool Toggle(bool value, string text)
		{
			if (sTaps.Remove(text ?? string.Empty))
				value = !value;
			Draw(Kind.Toggle, text).isOn = value;
			return value;
		}

		/// <summary>The entry tapped since the last pass, or the one selected.</summary>
		internal static int SelectionGrid(int selected, string[] texts)
		{
			for (int i = 0; i < texts.Length; i++)
			{
				if (sTaps.Remove(texts[i]))
					selected = i;
			}
			BeginHorizontal();
			for (int i = 0; i < texts.Length; i++)
				Draw(Kind.Toggle, texts[i]).isOn = i == selected;
			EndHorizontal();
			return selected;
		}

		/// <summary>The field's text: what was typed into it since the last pass, or the text it shows.</summary>
		internal static string TextField(string text)
		{
			Control before = sDrawn.Count > 0 ? sDrawn[sDrawn.Count - 1] : null;
			string name = sNextControlName ?? (before != null && before.kind == Kind.Label && before.row == sRow && sHorizontal > 0 ? before.text : string.Empty);
			sNextControlName = null;

			string typed;
			if (sTypes.TryGetValue(name, out typed))
			{
				sTypes.Remove(name);
				text = typed;
				sFocused = name;
				sReturnPending = true;
			}
			Draw(Kind.Field, text).name = name;
			return text;
		}
		#endregion

		#region The device
		/// <summary>Presses the button or toggle of that text in the next pass; false when the last pass drew none.</summary>
		internal static bool Tap(string text)
		{
			foreach (Control control in sLastDrawn)
			{
				if ((control.kind == Kind.Button || control.kind == Kind.Toggle) && control.text == text)
				{
					sTaps.Add(text);
					return true;
				}
			}
			return false;
		}

		/// <summary>Types the text into the field of that name in the next pass; false when the last pass drew none.</summary>
		internal static bool Type(string name, string text)
		{
			foreach (Control control in sLastDrawn)
			{
				if (control.kind == Kind.Field && control.name == name)
				{
					sTypes[name] = text;
					return true;
				}
			}
			return false;
		}

		internal static void Print(System.IO.TextWriter writer)
		{
			string heading = null;
			int row = int.MinValue;
			StringBuilder line = new StringBuilder();
			foreach (Control control in sLastDrawn)
			{
				if (control.heading != heading || control.row != row)
				{
					if (line.Length > 0)
						writer.WriteLine("  " + line);
					line.Length = 0;
					if (control.heading != heading)
						writer.WriteLine(control.heading);
					heading = control.heading;
					row = control.row;
				}
				else
				{
					line.Append(' ');
				}

				string text = control.text.Replace("\n", "\\n");
				switch (control.kind)
				{
					case Kind.Label: line.Append('"').Append(text).Append('"'); break;
					case Kind.Button: line.Append('[').Append(text).Append(']'); break;
					case Kind.Toggle: line.Append(control.isOn ? "[x] " : "[ ] ").Append(text); break;
					case Kind.Field: line.Append('<').Append(control.name).Append(": ").Append(text).Append('>'); break;
				}
			}
			if (line.Length > 0)
				writer.WriteLine("  " + line);
		}
		#endregion
	}
}
