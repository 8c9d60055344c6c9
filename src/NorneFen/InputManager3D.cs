/*
 * Mouse picking and click selection for 3D objects, built on InputManagerGeneric. CheckMouseRay
 * casts a ray from the main camera through the mouse and takes the nearest hit that is not
 * excluded by an InputObject3D's ignoreHit or by the funcIgnoreCollisions predicates. It then sets
 * hoverObject and hitMouseRay. LateUpdate turns a press of clickInputButton into selection changes
 * and ignores presses over UI.
 */
namespace NorneFen
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class InputManager3D : InputManagerGeneric<InputObject3D>
	{
		/// <summary>
		/// A null entry counts as ignoring every hit.
		/// </summary>
		public List<System.Func<RaycastHit, bool>> funcIgnoreCollisions = new List<System.Func<RaycastHit, bool>>();
		public string clickInputButton = "Submit";
		public bool checkMouseRay = true;
		[System.NonSerialized] public bool checkMouseSelection = true;
		public bool deselectOnClickUI;

		public float mouseMaxDist = 50f;
		public float mouseRayMaxDist = float.MaxValue;
		public LayerMask mouseRayLayers;

		private Collider mHitCollider;
		public Collider hitCollider { get { return mHitCollider; } }

		private bool mHitMouseRay = false;
		[DataObservable] public bool hitMouseRay
		{
			get { return mHitMouseRay; }
			protected set
			{
				if (mHitMouseRay == value)
					return;
				mHitMouseRay = value;
				// A change notification is published only when the value actually changes.
				this.UpdateData(nameof(hitMouseRay), hitMouseRay);
			}
		}

		/// <summary>
		/// Reuses the generic base's singleton cast to this type; it is null when that instance is
		/// a different subclass.
		/// </summary>
		public static new InputManager3D instance { get { return ManagerBase<InputManagerGeneric<InputObject3D>>.instance as InputManager3D; } }

		protected virtual void LateUpdate()
		{
			if (checkMouseSelection == true)
			{
				var eventSystem = EventSystem.current;
				if (Input.GetButtonDown(clickInputButton) == true)
				{
					var pointerOverGameObject = (eventSystem && eventSystem.IsPointerOverGameObject() == true);
					if (pointerOverGameObject == true)
					{
						// Clicking on UI drops the hover and, if deselectOnClickUI is set, clears
						// the selection.
						hoverObject = null;
						if (deselectOnClickUI == true)
							ClearSelectedObjects();
					}
					else
					{
						// When the per-frame ray check is off, the ray is cast on click only, so
						// hoverObject is up to date.
						if (checkMouseRay == false)
							CheckMouseRay();
						// A click on an unselected object selects it and, in single-selection
						// mode, deselects everything else. A click on empty space clears the
						// selection, and a click on an already selected object changes nothing.
						if (hoverObject && hoverObject.ignoreHit == false && hoverObject.isSelected == false)
						{
							hoverObject.isSelected = true;
							if (multipleSelection == false)
								ClearWithoutHoverObject();
						}
						else if (!hoverObject)
							ClearSelectedObjects();
					}
				}
			}
			
			if (checkMouseRay == true)
				CheckMouseRay();
		}

		public void CheckMouseRay()
		{
			if (!Camera.main)
				return;

			var mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			var hits = Physics.RaycastAll(mouseRay, mouseRayMaxDist, mouseRayLayers.value);
			InputObject3D inputObject = null;
			mHitCollider = null;
			if (hits != null && hits.Length > 0)
			{
				List<RaycastHit> hitList = new List<RaycastHit>(hits);
				// Hits are sorted by distance because RaycastAll does not return them in order.
				hitList.Sort(CompareHit);
				for (int i = 0; i < hitList.Count; i++)
				{
					var hit = hitList[i];
					if (!hit.collider)
						continue;
					var hoverObject = hit.collider.GetComponent<InputObject3D>();
					if (hoverObject && hoverObject.ignoreHit)
						continue;

					var ignoreHit = false;
					for (int j = 0; j < funcIgnoreCollisions.Count; j++)
					{
						if (funcIgnoreCollisions[j] == null || funcIgnoreCollisions[j](hit))
						{
							ignoreHit = true; break;
						}
					}
					if (ignoreHit == true)
						continue;

					// The collider of the first accepted hit is kept even when it has no
					// InputObject3D, so hitMouseRay can be true while hoverObject is null.
					if (!hitCollider)
						mHitCollider = hit.collider;
					inputObject = hoverObject;
					break;
				}
			}
			hitMouseRay = (hitCollider || inputObject);
			hoverObject = inputObject;
		}

		/// <summary>
		/// Sorts in ascending distance order; equal distances compare as 0.
		/// </summary>
		int CompareHit(RaycastHit h1, RaycastHit h2)
		{
			if (h1.distance > h2.distance)
				return 1;
			else if (h1.distance < h2.distance)
				return -1;
			return 0;
		}
	}
}
