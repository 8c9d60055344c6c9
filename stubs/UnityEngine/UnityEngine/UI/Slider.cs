// Stand-in for Unity's UnityEngine.UI.Slider: a value between a minimum and a maximum, rounded
// when it takes whole numbers. A change of the value raises onValueChanged; a new range or
// rounding applies to the value at once.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField]
		float mMinValue = 0f;
		[SerializeField]
		float mMaxValue = 1f;
		[SerializeField]
		bool mWholeNumbers;
		[SerializeField]
		float mValue;
		[SerializeField]
		SliderEvent mOnValueChanged = new SliderEvent();

		public float minValue
		{
			get { return mMinValue; }
			set
			{
				if (mMinValue == value)
					return;

				mMinValue = value;
				Set(mValue);
			}
		}

		public float maxValue
		{
			get { return mMaxValue; }
			set
			{
				if (mMaxValue == value)
					return;

				mMaxValue = value;
				Set(mValue);
			}
		}

		public bool wholeNumbers
		{
			get { return mWholeNumbers; }
			set
			{
				if (mWholeNumbers == value)
					return;

				mWholeNumbers = value;
				Set(mValue);
			}
		}

		public virtual float value
		{
			get { return mWholeNumbers ? Mathf.Round(mValue) : mValue; }
			set { Set(value); }
		}

		public SliderEvent onValueChanged
		{
			get { return mOnValueChanged; }
			set { mOnValueChanged = value; }
		}

		void Set(float input)
		{
			float newValue = Mathf.Clamp(input, mMinValue, mMaxValue);
			if (mWholeNumbers)
				newValue = Mathf.Round(newValue);

			if (mValue == newValue)
				return;

			mValue = newValue;
			mOnValueChanged.Invoke(newValue);
		}
	}
}
