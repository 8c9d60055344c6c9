// Stand-in for Unity's UnityEngine.EventSystems.PointerInputModule: the base of the input modules
// that drive pointers. It keeps each pointer's last event data by pointer id, so that it can
// tell whether a pointer is over an object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class PointerInputModule : BaseInputModule
	{
		public const int kMouseLeftId = -1;

		readonly Dictionary<int, PointerEventData> mPointerData = new Dictionary<int, PointerEventData>();

		/// <summary>Sends the pointer's exit and enter events for the object its current raycast hit.</summary>
		protected virtual void ProcessMove(PointerEventData pointerEvent)
		{
			mPointerData[pointerEvent.pointerId] = pointerEvent;
			HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
		}

		public override bool IsPointerOverGameObject(int pointerId)
		{
			PointerEventData data;
			return mPointerData.TryGetValue(pointerId, out data) && data.pointerEnter != null;
		}
	}
}
