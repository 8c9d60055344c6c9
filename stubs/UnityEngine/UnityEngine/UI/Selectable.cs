// Stand-in for Unity's UnityEngine.UI.Selectable: the base of the UI controls a pointer can use
// (Button, Toggle, Slider, InputField, Dropdown). It keeps whether the control is interactable,
// and a press on it makes it the event system's selected object. It handles the pointer and
// selection events as Unity's does, so that they stop at the control and do not go on to its
// parents; the highlight they drive is not drawn here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField]
		bool mInteractable = true;

		public bool interactable
		{
			get { return mInteractable; }
			set { mInteractable = value; }
		}

		/// <summary>
		/// Whether the control can be used: it is interactable and no enabled CanvasGroup above it
		/// (its own included) turns interaction off.
		/// </summary>
		public virtual bool IsInteractable()
		{
			if (!mInteractable)
				return false;

			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled && !group.interactable)
					return false;
			}
			return true;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			if (IsInteractable() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
		}
	}
}
