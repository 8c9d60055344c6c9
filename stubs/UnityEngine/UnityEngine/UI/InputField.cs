// Stand-in for Unity's UnityEngine.UI.InputField: a text entry. It keeps its text, raising
// onValueChanged when the text changes. The player's input device types into it: the typed
// characters replace the text (as the field selects all when it takes the focus), each through
// the check for typed characters (onValidateInput), and then the edit ends (onEndEdit).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		/// <summary>Checks a character typed at charIndex of text; the character returned is the one added, '\0' adds none.</summary>
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[SerializeField]
		string mText = string.Empty;
		[SerializeField]
		OnChangeEvent mOnValueChanged = new OnChangeEvent();
		[SerializeField]
		SubmitEvent mOnEndEdit = new SubmitEvent();

		public OnValidateInput onValidateInput { get; set; }

		public string text
		{
			get { return mText; }
			set
			{
				string newText = value ?? string.Empty;
				if (mText == newText)
					return;

				mText = newText;
				mOnValueChanged.Invoke(mText);
			}
		}

		public OnChangeEvent onValueChanged
		{
			get { return mOnValueChanged; }
			set { mOnValueChanged = value; }
		}

		/// <summary>Raised with the text when an edit ends.</summary>
		public SubmitEvent onEndEdit
		{
			get { return mOnEndEdit; }
			set { mOnEndEdit = value; }
		}

		/// <summary>Types the characters in place of the text, as the device's keyboard does, then ends the edit.</summary>
		internal void Type(string typed)
		{
			text = string.Empty;
			foreach (char c in typed)
			{
				char added = onValidateInput != null ? onValidateInput(mText, mText.Length, c) : c;
				if (added != '\0')
					text = mText + added;
			}
			mOnEndEdit.Invoke(mText);
		}
	}
}
