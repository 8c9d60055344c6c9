// Stand-in for Unity's UnityEngine.UI.Dropdown: a list of options (text and image) and the index
// of the chosen one. A change of the index raises onValueChanged; the index stays within the
// options, and with no options it does not change.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField]
			string mText;
			[SerializeField]
			Sprite mImage;

			public OptionData(string text)
			{
				mText = text;
			}

			public OptionData(Sprite image)
			{
				mImage = image;
			}

			public string text
			{
				get { return mText; }
				set { mText = value; }
			}

			public Sprite image
			{
				get { return mImage; }
				set { mImage = value; }
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField]
		List<OptionData> mOptions = new List<OptionData>();
		[SerializeField]
		int mValue;
		[SerializeField]
		DropdownEvent mOnValueChanged = new DropdownEvent();

		public List<OptionData> options
		{
			get { return mOptions; }
			set { mOptions = value; }
		}

		public int value
		{
			get { return mValue; }
			set
			{
				if (mOptions.Count == 0)
					return;

				int newValue = Mathf.Clamp(value, 0, mOptions.Count - 1);
				if (newValue == mValue)
					return;

				mValue = newValue;
				mOnValueChanged.Invoke(mValue);
			}
		}

		public DropdownEvent onValueChanged
		{
			get { return mOnValueChanged; }
			set { mOnValueChanged = value; }
		}

		public void AddOptions(List<string> options)
		{
			foreach (string option in options)
				mOptions.Add(new OptionData(option));
		}

		public void AddOptions(List<Sprite> options)
		{
			foreach (Sprite option in options)
				mOptions.Add(new OptionData(option));
		}

		/// <summary>Removes every option; the chosen index goes back to 0.</summary>
		public void ClearOptions()
		{
			mOptions.Clear();
			mValue = 0;
		}
	}
}
