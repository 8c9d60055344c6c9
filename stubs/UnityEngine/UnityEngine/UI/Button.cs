// Stand-in for Unity's UnityEngine.UI.Button: a control that invokes its onClick event when it
// is clicked (a pointer click sent through ExecuteEvents) while active and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField]
		ButtonClickedEvent mOnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return mOnClick; }
			set { mOnClick = value; }
		}

		/// <summary>A click of the left button presses the button.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			if (IsActive() && IsInteractable())
				mOnClick.Invoke();
		}
	}
}
