// Stand-in for Unity's UnityEngine.EventSystems.BaseInputModule: the base of the components that
// turn input into UI events; the event system on the same object runs the one in use each frame
// through Process.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	[RequireComponent(typeof(EventSystem))]
	public abstract class BaseInputModule : UIBehaviour
	{
		EventSystem mEventSystem;

		protected EventSystem eventSystem
		{
			get
			{
				if (mEventSystem == null)
					mEventSystem = GetComponent<EventSystem>();
				return mEventSystem;
			}
		}

		/// <summary>Reads the input and sends the events of one frame.</summary>
		public abstract void Process();

		public virtual bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}

		/// <summary>The first result that hit an object, or an empty result.</summary>
		protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
		{
			for (int i = 0; i < candidates.Count; i++)
			{
				if (candidates[i].gameObject != null)
					return candidates[i];
			}
			return new RaycastResult();
		}

		/// <summary>
		/// Moves the pointer's hover to the new target: the objects it leaves, from the old target
		/// up to the parent both share, get OnPointerExit; those it comes over get OnPointerEnter.
		/// </summary>
		protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
		{
			GameObject oldTarget = currentPointerData.pointerEnter;
			if (oldTarget == newEnterTarget)
				return;

			Transform common = null;
			if (oldTarget != null && newEnterTarget != null)
			{
				for (Transform t = newEnterTarget.transform; t != null && common == null; t = t.parent)
				{
					if (oldTarget.transform.IsChildOf(t))
						common = t;
				}
			}

			if (oldTarget != null)
			{
				for (Transform t = oldTarget.transform; t != null && t != common; t = t.parent)
					ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
			}

			currentPointerData.pointerEnter = newEnterTarget;
			if (newEnterTarget != null)
			{
				for (Transform t = newEnterTarget.transform; t != null && t != common; t = t.parent)
					ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
			}
		}
	}
}
