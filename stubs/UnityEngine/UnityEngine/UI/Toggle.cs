// Stand-in for Unity's UnityEngine.UI.Toggle: an on/off control. A click switches it while it is
// active and interactable; a change of isOn raises onValueChanged. In a ToggleGroup, switching
// one on switches the others of the group off, and the last one on stays on unless the group
// allows switching all off.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField]
		ToggleGroup mGroup;
		[SerializeField]
		bool mIsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>
		/// The group the toggle belongs to. Joining a group while on switches the group's other
		/// toggles off.
		/// </summary>
		public ToggleGroup group
		{
			get { return mGroup; }
			set
			{
				if (mGroup == value)
					return;

				if (mGroup != null)
					mGroup.UnregisterToggle(this);

				mGroup = value;
				if (mGroup != null)
				{
					mGroup.RegisterToggle(this);
					if (mIsOn)
						mGroup.NotifyToggleOn(this);
				}
			}
		}

		public bool isOn
		{
			get { return mIsOn; }
			set { Set(value); }
		}

		void Set(bool value)
		{
			if (mIsOn == value)
				return;

			if (mGroup != null)
			{
				mGroup.RegisterToggle(this);
				if (!value && !mGroup.allowSwitchOff && !mGroup.AnyOtherToggleOn(this))
					return;
			}

			mIsOn = value;
			if (mIsOn && mGroup != null)
				mGroup.NotifyToggleOn(this);
			onValueChanged.Invoke(mIsOn);
		}

		/// <summary>The group switches the toggle off when another of it comes on.</summary>
		internal void SwitchOffByGroup()
		{
			if (!mIsOn)
				return;

			mIsOn = false;
			onValueChanged.Invoke(false);
		}

		/// <summary>A click of the left button switches the toggle.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			if (IsActive() && IsInteractable())
				isOn = !isOn;
		}
	}
}
