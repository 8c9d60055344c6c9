/*
 * Generic singleton that tracks the hovered input object and the set of selected objects for one
 * kind of InputObjectBase. Selection state lives on the objects themselves. Setting an object's
 * isSelected calls AddSelectedObject or RemoveSelectedObject here, and those methods set
 * isSelected in turn. The early-return checks on both sides stop the recursion.
 */
namespace NorneFen
{
	using System.Collections.Generic;
	using UnityEngine;

	public class InputManagerGeneric<T> : ManagerBase<InputManagerGeneric<T>>
		, IInputManagerGeneric<T>
		, IInputManagerBase
		where T : InputObjectBase
	{
		private T mHoverObject;
		private HashSet<T> mSelectedObjects = new HashSet<T>();

		public T hoverObject
		{
			get { return mHoverObject; }
			set
			{
				if (mHoverObject == value)
					return;

				// A selected object keeps its hover highlight when the pointer moves off it.
				if (mHoverObject && mHoverObject.isSelected == false)
					mHoverObject.isHover = false;
				mHoverObject = value;
				if (mHoverObject)
					mHoverObject.isHover = true;
			}
		}
		public InputObjectBase _hoverObject { get { return hoverObject; } }

		[SerializeField] private bool _multipleSelection = false;
		public bool multipleSelection { get { return _multipleSelection; } set { _multipleSelection = value; } }

		/// <summary>
		/// Returns a copy, so callers can change the selection while iterating over it.
		/// </summary>
		public List<T> selectedObjects { get { return new List<T>(mSelectedObjects); } }

		public void _AddSelectedObject(InputObjectBase inputObject) { AddSelectedObject(inputObject as T); }
		public virtual void AddSelectedObject(T inputObject)
		{
			if (mSelectedObjects.Contains(inputObject))
				return;
			mSelectedObjects.Add(inputObject);
			inputObject.isSelected = true;
		}

		public void _RemoveSelectedObject(InputObjectBase inputObject) { RemoveSelectedObject(inputObject as T); }
		public virtual void RemoveSelectedObject(T inputObject)
		{
			if (!mSelectedObjects.Remove(inputObject))
				return;
			inputObject.isSelected = false;
			if (inputObject != hoverObject)
				inputObject.isHover = false;
		}

		public virtual void ClearSelectedObjects()
		{
			// Calls on an instance other than the singleton are forwarded to the singleton.
			if (this != instance)
			{
				instance.ClearSelectedObjects();
				return;
			}

			// Iterates over a copy, because clearing isSelected can remove objects from
			// mSelectedObjects through the object's setter.
			foreach (var inputObject in new List<T>(mSelectedObjects))
			{
				inputObject.isHover = false;
				inputObject.isSelected = false;
			}
		}

		public virtual void ClearWithoutHoverObject()
		{
			if (this != instance)
			{
				instance.ClearWithoutHoverObject();
				return;
			}
			
			foreach (var inputObject in new List<T>(mSelectedObjects))
			{
				// The hovered object stays selected and highlighted.
				if (inputObject == hoverObject)
					continue;
				inputObject.isHover = false;
				inputObject.isSelected = false;
			}
		}
	}
}
