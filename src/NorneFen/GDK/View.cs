/*
 * Drives a camera through a chain of View components. Each LateUpdate, ViewController copies the
 * camera into ViewParameters, lets every target view write target values in priority order, copies
 * targets to results, lets result views adjust those, and writes the results back to the camera.
 * Setting View.controller is what moves a view between controllers. ViewManager holds View
 * templates and instances.
 */
using UnityEngine;

namespace NorneFen.GDK
{
	[AddComponentMenu("NorneFen/" + nameof(NorneFen) + "." + nameof(GDK) + "." + nameof(View))]
	public abstract class View : TemplateAndInstance<View>
	{
		[System.NonSerialized]
		public int priority;

		bool mIsEnabled;
		ViewController mController;

		public abstract bool isTargetView { get; }
		public abstract bool isResultView { get; }

		protected View() { }

		/// <summary>
		/// OnChangedEnable fires only when the value actually changes.
		/// </summary>
		public bool isEnabled
		{
			get
			{
				return mIsEnabled;
			}
			set
			{
				if (mIsEnabled == value)
					return;

				mIsEnabled = value;
				OnChangedEnable();
			}
		}

		/// <summary>
		/// Setting this moves the view between controllers. When cleared to null, the old controller's
		/// RemoveView uses destroy = true, so the instance is also removed through ViewManager.
		/// </summary>
		public ViewController controller
		{
			get
			{
				return mController;
			}
			// The view is detached from the old controller before it is added to the new one, so
			// it is never listed by both.
			set
			{
				if (mController == value)
					return;

				LogMon.Log("View.set_controller : " + (mController ? mController.name : "null") + " -> " + (value ? value.name : "null"));

				var old = mController;
				mController = value;

				if (old)
					old.RemoveView(this, !mController);

				if (mController)
					mController.AddView(this);
			}
		}

		protected virtual void OnChangedEnable() { }

		public virtual void UpdateTargetView(ViewParameters viewParameters) { }
		public virtual void UpdateResultView(ViewParameters viewParameters) { }
	}

	public class ViewParameters
	{
		Vector3 mPosition;
		Quaternion mRotation;
		float mFov;
		Rect mViewport;

		public bool hasLookAt;

		public Vector3 targetPosition;
		public Quaternion targetRotation;
		public Vector3 targetLookAt;
		public float targetFov;
		public Rect targetViewport;

		public Vector3 resultPosition;
		public Quaternion resultRotation;
		public Vector3 resultLookAt;
		public float resultFov;
		public Rect resultViewport;

		public ViewParameters() { }

		public Vector3 position { get { return mPosition; } }
		public Quaternion rotation { get { return mRotation; } }
		public float fov { get { return mFov; } }
		public Rect viewport { get { return mViewport; } }

		/// <summary>
		/// Each frame starts from the camera's current state, and hasLookAt is reset. targetLookAt
		/// keeps last frame's value unless a view sets it.
		/// </summary>
		public void Init(Camera camera)
		{
			mPosition = camera.transform.position;
			mRotation = camera.transform.rotation;
			mFov = camera.fieldOfView;
			mViewport = camera.rect;

			targetPosition = position;
			targetRotation = rotation;
			hasLookAt = false;
			targetFov = fov;
			targetViewport = viewport;
		}

		public void TargetToResult()
		{
			resultPosition = targetPosition;
			resultRotation = targetRotation;
			resultLookAt = targetLookAt;
			resultFov = targetFov;
			resultViewport = targetViewport;
		}

		public void Apply(Camera camera)
		{
			if (camera.transform.position != resultPosition)
				camera.transform.position = resultPosition;

			if (camera.transform.rotation != resultRotation)
				camera.transform.rotation = resultRotation;

			// LookAt runs after the rotation is set, so when hasLookAt is on, the look-at point
			// overrides resultRotation.
			if (hasLookAt)
				camera.transform.LookAt(resultLookAt, Vector3.up);

			if (camera.fieldOfView != resultFov)
				camera.fieldOfView = resultFov;

			if (camera.rect != resultViewport)
				camera.rect = resultViewport;
		}
	}

	[AddComponentMenu("NorneFen/" + nameof(NorneFen) + "." + nameof(GDK) + "." + nameof(ViewController))]
	public class ViewController : MonoBehaviour
	{
		public Camera camera;
		public ViewParameters viewParameters = new ViewParameters();

		System.Collections.Generic.List<View> mAllViewList = new System.Collections.Generic.List<View>();
		protected System.Collections.Generic.List<View> mTargetViewList = new System.Collections.Generic.List<View>();
		protected System.Collections.Generic.List<View> mResultViewList = new System.Collections.Generic.List<View>();

		/// <summary>
		/// Returns a copy, so callers can't change the controller's lists.
		/// </summary>
		public System.Collections.Generic.List<View> allViews { get { return new System.Collections.Generic.List<View>(mAllViewList); } }

		/// <summary>
		/// Lists the view by its isTargetView and isResultView flags. A view with neither is not
		/// tracked but is still reparented and enabled. This does not set view.controller; the
		/// controller setter is the path that keeps both sides in step.
		/// </summary>
		public void AddView(View view)
		{
			if (!view)
				return;

			var added = false;

			if (view.isTargetView && !mTargetViewList.Contains(view))
			{
				mTargetViewList.Add(view);
				added = true;
			}

			if (view.isResultView && !mResultViewList.Contains(view))
			{
				mResultViewList.Add(view);
				added = true;
			}

			if (added)
			{
				mAllViewList.Add(view);
				SortView();
			}

			view.transform.SetParent(transform);
			view.isEnabled = true;
		}

		public void RemoveView(View view, bool destroy)
		{
			var removed = false;

			if (mTargetViewList.Remove(view))
				removed = true;

			if (mResultViewList.Remove(view))
				removed = true;

			if (removed)
			{
				mAllViewList.Remove(view);
				SortView();
			}

			// The view is disabled even when it wasn't listed here.
			view.isEnabled = false;
			if (destroy)
				ViewManager.instance.RemoveInstance(view, true);
		}

		public void RemoveView(View view)
		{
			RemoveView(view, true);
		}

		protected virtual void Awake()
		{
			if (!camera)
				camera = GetComponent<Camera>();
		}

		/// <summary>
		/// Runs in LateUpdate, after Update, so views read targets already moved this frame.
		/// Destroyed views are skipped by Unity's null check.
		/// </summary>
		protected virtual void LateUpdate()
		{
			if (!camera)
				return;

			viewParameters.Init(camera);

			for (int i = 0; i < mTargetViewList.Count; ++i)
			{
				if (mTargetViewList[i])
					mTargetViewList[i].UpdateTargetView(viewParameters);
			}

			viewParameters.TargetToResult();

			for (int i = 0; i < mResultViewList.Count; ++i)
			{
				if (mResultViewList[i])
					mResultViewList[i].UpdateResultView(viewParameters);
			}

			viewParameters.Apply(camera);
		}

		protected void SortView()
		{
			// Ascending priority, so a view with priority 10 runs after one with 0 and its writes
			// win. List.Sort is not stable, so views with equal priority may swap order.
			mTargetViewList.Sort(CompareViews);
			mResultViewList.Sort(CompareViews);
		}

		int CompareViews(View v1, View v2)
		{
			return v1.priority - v2.priority;
		}
	}

	[System.Serializable]
	public class ViewDataSheet : TemplateDataSheet<View> { }

	public class ViewManager : TemplateAndInstanceManager<View>
	{
		[DataSheet]
		public ViewDataSheet _dataSheet = new ViewDataSheet();

		public static new ViewManager instance { get { return TemplateAndInstanceManager<View>.instance as ViewManager; } }

		public override string templateType { get { return "View"; } }
		public override bool editorDrawLocalized { get { return false; } }

		public override TemplateDataSheet<View> dataSheet { get { return _dataSheet; } }
	}
}
