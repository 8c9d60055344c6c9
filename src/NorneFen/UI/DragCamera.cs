using UnityEngine;
using UnityEngine.EventSystems;

namespace NorneFen.UI
{
	/// <summary>
	/// Passes the presses and drags of the pointer on this UI element to a DraggableCamera.
	/// </summary>
	public class DragCamera : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IPointerClickHandler
	{
		public DraggableCamera draggableCamera;

		public void OnPointerDown(PointerEventData eventData)
		{
			if (draggableCamera)
				draggableCamera.Press(true);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (draggableCamera)
				draggableCamera.Press(false);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (draggableCamera)
				draggableCamera.Drag(eventData.delta);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
		}
	}
}
