// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the scene's hub of UI events. It
// holds the selected object (sending deselect and select to the objects through ExecuteEvents),
// runs the first enabled input module on its object each frame, and answers whether a pointer
// is over an object: in the frame of a UI tap from the player's input device, or as the input
// module tracks it. Its raycasts find nothing: nothing is rendered to be hit.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static EventSystem sCurrent;

		[SerializeField]
		GameObject mFirstSelected;

		GameObject mCurrentSelected;
		bool mSelecting;

		protected EventSystem()
		{
			UnityPlayer.AddEngineUpdate(this);
		}

		/// <summary>
		/// The event system in use: the one set last while it is enabled, otherwise the first
		/// enabled one in the scenes.
		/// </summary>
		public static EventSystem current
		{
			get
			{
				if (sCurrent == null || !sCurrent.isActiveAndEnabled)
				{
					sCurrent = null;
					foreach (EventSystem system in FindObjectsOfType<EventSystem>())
					{
						if (system.isActiveAndEnabled)
						{
							sCurrent = system;
							break;
						}
					}
				}
				return sCurrent;
			}
			set { sCurrent = value; }
		}

		public GameObject firstSelectedGameObject
		{
			get { return mFirstSelected; }
			set { mFirstSelected = value; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return mCurrentSelected; }
		}

		/// <summary>The first enabled input module on the event system's object.</summary>
		public BaseInputModule currentInputModule
		{
			get
			{
				foreach (BaseInputModule module in GetComponents<BaseInputModule>())
				{
					if (module.isActiveAndEnabled)
						return module;
				}
				return null;
			}
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		/// <summary>
		/// Makes the object the selected one: the last selected gets OnDeselect, the new one
		/// OnSelect, with the event data given.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (mSelecting)
			{
				Debug.LogError("SetSelectedGameObject(" + selected + ") ignored: called from a select or deselect handler.");
				return;
			}

			if (selected == mCurrentSelected)
				return;

			mSelecting = true;
			try
			{
				ExecuteEvents.Execute(mCurrentSelected, pointer, ExecuteEvents.deselectHandler);
				mCurrentSelected = selected;
				ExecuteEvents.Execute(mCurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			finally
			{
				mSelecting = false;
			}
		}

		public bool IsPointerOverGameObject()
		{
			return IsPointerOverGameObject(PointerInputModule.kMouseLeftId);
		}

		/// <summary>
		/// Whether the pointer of that id is over an object: in the frame of a UI tap from the
		/// player's input device, or as the input module in use tracks it.
		/// </summary>
		public bool IsPointerOverGameObject(int pointerId)
		{
			BaseInputModule module = currentInputModule;
			return InputDevice.pointerOverUI || (module != null && module.IsPointerOverGameObject(pointerId));
		}

		/// <summary>Nothing is rendered, so no raycaster hits anything: the list comes back empty.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}

		/// <summary>Each frame the event system in use runs its input module.</summary>
		internal override void EngineUpdate()
		{
			if (current != this)
				return;

			BaseInputModule module = currentInputModule;
			if (module != null)
				module.Process();
		}
	}
}
