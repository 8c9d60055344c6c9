/*
 * Base for objects that react to hover and selection. Changing isHover scales the object with
 * iTween and calls an optional named method. Changing isSelected also registers the object with
 * its input manager. Named methods are resolved by SetupFunctions against a data container or the
 * value named by dataName. Each change is published with UpdateData for data binding.
 */
namespace NorneFen
{
	using System.Reflection;
	using UnityEngine;

	public abstract class InputObjectBase : DataContainer
	{
		public abstract IInputManagerBase inputManager { get; }

		[DataObservable] public bool isHover
		{
			get { return mIsHover; }
			set
			{
				if (mIsHover == value)
					return;
				mIsHover = value;
				if (isHover == true)
					OnHover();
				else
					OnUnhover();
				this.UpdateData(nameof(isHover), isHover);
			}
		}
		[DataObservable] public bool isSelected
		{
			get { return mIsSelected; }
			set
			{
				if (mIsSelected == value)
					return;
				mIsSelected = value;
				// Without a manager, isSelected still changes and is published, but no selection
				// callbacks run.
				if (inputManager != null)
				{
					if (isSelected == true)
					{
						// The manager sets isSelected to true again, which returns early because
						// the value already matches.
						inputManager._AddSelectedObject(this);
						OnSelected();
					}
					else
					{
						inputManager._RemoveSelectedObject(this);
						OnDeselected();
					}
				}
				this.UpdateData(nameof(isSelected), isSelected);
			}
		}

		[DataContainer] public DataContainer dataContainer;
		[DataContainerItem] public string dataName;

		public float hoverTweenScale = 1.2f;
		public float hoverTweenDuration = 0.5f;
		public iTween.EaseType hoverTweenScaleType = iTween.EaseType.easeOutBounce;
		public iTween.EaseType unhoverTweenScaleType = iTween.EaseType.easeOutBounce;
		[DataFunctionName] public string hoverFunction;
		[DataFunctionName] public string unhoverFunction;
		[DataFunctionName] public string selectionFunction;
		[DataFunctionName] public string deselectionFunction;

		private bool mIsHover = false;
		private bool mIsSelected = false;
		public bool ignoreHit = false;

		private MethodInfo mHoverMethod = null;
		private MethodInfo mUnhoverMethod = null;
		private MethodInfo mSelectionMethod = null;
		private MethodInfo mDeselectionMethod = null;
		private object mMethodObject;
		private Vector3 mOriginScale;

		protected virtual void Awake()
		{
			mOriginScale = transform.localScale;

			SetupFunctions();
		}
		protected virtual void OnDestroy()
		{
			// Resetting state on destroy removes the object from its manager's selection and
			// undoes the hover.
			if (isHover == true)
				isHover = false;
			if (isSelected == true)
				isSelected = false;
		}

		public void SetupFunctions()
		{
			// Each call overwrites mMethodObject, and InvokeDataFunction resolves it again before
			// every invoke.
			CallDataFunction.SetupFunction(dataContainer, dataName, hoverFunction, out mHoverMethod, out mMethodObject);
			CallDataFunction.SetupFunction(dataContainer, dataName, unhoverFunction, out mUnhoverMethod, out mMethodObject);
			CallDataFunction.SetupFunction(dataContainer, dataName, selectionFunction, out mSelectionMethod, out mMethodObject);
			CallDataFunction.SetupFunction(dataContainer, dataName, deselectionFunction, out mDeselectionMethod, out mMethodObject);
		}
		private void InvokeDataFunction(MethodInfo method)
		{
			if (method == null)
				return;

			// The target is resolved at call time: it is the value named by dataName inside
			// dataContainer, or the container itself. A null target skips the call, and methods
			// are invoked with no arguments.
			if (string.IsNullOrEmpty(dataName) == false)
			{
				IDataContainer dc = dataContainer;
				mMethodObject = DataManager.instance.GetDataValue(ref dc, dataName, out _);
			}
			else
				mMethodObject = dataContainer;

			if (mMethodObject != null)
				method.Invoke(mMethodObject, null);
		}

		protected virtual void OnSelected()
		{
			InvokeDataFunction(mSelectionMethod);
		}
		protected virtual void OnDeselected()
		{
			// A deselected object keeps its hover only while it is still the manager's hover
			// object.
			if (inputManager._hoverObject != this)
				isHover = false;

			InvokeDataFunction(mDeselectionMethod);
		}

		protected virtual void OnHover()
		{
			// Scales to mOriginScale × hoverTweenScale. With the defaults, a scale of (1,1,1)
			// grows to (1.2,1.2,1.2) over 0.5 s.
			var props = iTween.Hash(
				"scale", mOriginScale * hoverTweenScale,
				"time", hoverTweenDuration,
				"easeType", hoverTweenScaleType.ToString()
			);
			iTween.ScaleTo(gameObject, props);

			InvokeDataFunction(mHoverMethod);
		}
		protected virtual void OnUnhover()
		{
			// Returns to the scale recorded in Awake.
			var props = iTween.Hash(
				"scale", mOriginScale,
				"time", hoverTweenDuration,
				"easeType", unhoverTweenScaleType.ToString()
			);
			iTween.ScaleTo(gameObject, props);

			InvokeDataFunction(mUnhoverMethod);
		}
	}
}
