// Stand-in for Unity's UnityEngine.UI.InputField: a text entry. It keeps its text, raising
// onValueChanged when the text changes, and the check for typed characters (onValidateInput)
// that typing would go through; nothing is typed here, so only the scripts set the text.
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

		[SerializeField]
		string mText = string.Empty;
		[SerializeField]
		OnChangeEvent mOnValueChanged = new OnChangeEvent();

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
	}
}
