/*
 * Drives the main screen split between a lower center view and an upper region by animating one 0
 * to 1 value, centerPosition. Every move request (top, center, edit bar, toggles) goes through
 * MoveTo. MoveTo records the static target, can persist it through OptionManager, and then either
 * snaps or starts a coroutine that steps the value each frame. Every step calls UpdateCenter.
 * UpdateCenter turns the value into anchor heights for the bar and region lists, fades toggleable
 * canvas groups, resizes the tagged camera's viewport, sets the camera view's angle and distance,
 * and raises onChangeCenterPosition. BeginMove and EndMove bracket each animation: they switch
 * post effects and push observable status, scene name and help flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.UI;

namespace TORRILIO
{
	public class UIMainLayout : DataContainer
	{
		/// <summary>
		/// Static event raised at the end of every UpdateCenter, on snaps and on each animation
		/// step; listeners read centerPosition from the instance passed in.
		/// </summary>
		public static EventDelegates1<UIMainLayout> onChangeCenterPosition = new EventDelegates1<UIMainLayout>();
		
		public enum Status
		{
			Center,
			Top,
			/// <summary>
			/// Reported while the layout is animating, or when the saved target is neither exactly
			/// 0 nor exactly 1.
			/// </summary>
			None = 100, // Moving...
		}
		
		#region UI relative data
		/// <summary>
		/// Settings for one canvas group that fades as the layout rises. hideInTown applies in town
		/// scenes and hideInDungeon elsewhere; otherwise the group stays fully opaque.
		/// </summary>
		[System.Serializable]
		public class ToggleUI
		{
			public bool hideInDungeon = false;
			public bool hideInTown = false;
			public CanvasGroup canvasGroup = null;
		}
		
		private bool mShowHelpCenter = false;
		private bool mShowHelpTop = false;
		
		private Camera mCamera = null;
		private CameraViewBase mCameraView = null;
		#endregion

		#region Public members
		public List<RectTransform> centerBarList = new List<RectTransform>();
		public List<RectTransform> topRegionList = new List<RectTransform>();
		public List<RectTransform> bottomRegionList = new List<RectTransform>();
		public List<Camera> bottomCameraList = new List<Camera>();
		public List<ToggleUI> toggleUiList = new List<ToggleUI>();
		
		public string cameraTag = "MainCamera";
		/// <summary>
		/// UpdateCenter passes y before x to InverseLerp, so alpha is 1 at or below x and 0 at or
		/// above y; with the defaults, centerPosition 0.35 gives alpha 0.5.
		/// </summary>
		public Vector2 alphaRange = new Vector2(0f, 0.7f);
		public Vector3 centerCameraAngle = new Vector3(45f, -135f, 0f);
		public Vector3 topCameraAngle = new Vector3(50f, -135f, 0f);
		public Vector2 cameraViewDistRange = new Vector2(18f, 22f);
		
		/// <summary>
		/// Normalized anchor heights that UpdateCenter lerps between by centerPosition, using the
		/// town top value in town. centerPosition_EditBar is different: it is a centerPosition
		/// value used as a move target.
		/// </summary>
		public float centerPosition_Center = 0.53125f;
		public float centerPosition_Top = 0.95f;
		public float centerPosition_Top_Town = 0.9f;
		public float centerPosition_EditBar = 0.7f;
		
		/// <summary>
		/// 0 is fully centered and 1 fully top; the layout only follows this value when
		/// UpdateCenter runs.
		/// </summary>
		[Range(0f, 1f)]
		public float centerPosition;
		private float mLastCenterPosition;
		
		public float centerPositionSpeed = 1f;
		
		/// <summary>
		/// Handle of the running animation, or null when idle. MoveTo stops it before starting a
		/// new one, and ToggleMap and ToggleEditBar test it to detect motion.
		/// </summary>
		private Coroutine mCurrentProcess = null;
		
		[EditorButton("EditorMoveTo")]
		public bool editorMoveTo = false;
		
		[EditorButton("MoveToTop")]
		public bool moveToTop = false;
		[EditorButton("MoveToCenter")]
		public bool moveToCenter = false;
		
		[EditorButton("MoveToEditBar")]
		public bool moveToEditBar = false;
		#endregion
		
		#region Public properties
		public static UIMainLayout instance { get; private set; }
		
		/// <summary>
		/// Derived from the saved target, not the current position, so it reports the chosen mode
		/// even while the edit bar or an animation has moved the layout elsewhere.
		/// </summary>
		public static Status status
		{
			get
			{
				if(savedTargetPosition == 0f) return Status.Center;
				if(savedTargetPosition == 1f) return Status.Top;
				
				return Status.None;
			}
		}
		
		/// <summary>
		/// MoveTo writes this only when saveTarget is true; _ReturnToSaved moves back to it.
		/// </summary>
		public static float savedTargetPosition { get; set; }
		/// <summary>
		/// Target of the most recent MoveTo, whether or not it was saved.
		/// </summary>
		public static float targetPosition { get; private set; }
		
		public static bool editBarOpened { get; private set; }
		
		/// <summary>
		/// Outside play mode this reports town, and with no current scene it also counts as town.
		/// </summary>
		public static bool isInTown
		{
			get
			{
				if(!Application.isPlaying) return true;
				return !D.selfScene || D.selfScene.sceneOptions.isTown;
			}
		}
		
		/// <summary>
		/// Reports Top both at the full top and at the edit bar position. The comparisons are
		/// exact, so any other value while idle reports Center.
		/// </summary>
		[DataObservable] public Status currentStatus
		{
			get
			{
				if(isMoving) return Status.None;
				
				if(centerPosition == 1f || centerPosition == centerPosition_EditBar)
					return Status.Top;
				
				return Status.Center;
			}
		}
		
		/// <summary>
		/// Empty when there is no scene. Outside town it is always the scene's template name. In
		/// town it is the template name only at the top, otherwise the world map.
		/// </summary>
		[DataObservable] public string sceneName
		{
			get
			{
				if(!D.selfScene) return string.Empty;
				
				if(!isInTown)
					return D.selfScene.templateName;
				
				if(currentStatus == Status.Top)
					return D.selfScene.templateName;
				else 
				return "Scene/WorldMap";
			}
		}
		
		[DataObservable] public bool showHelpCenter
		{
			get { return mShowHelpCenter; }
			set { this.CheckUpdateData("showHelpCenter", ref mShowHelpCenter, value); }
		}
		[DataObservable] public bool showHelpTop
		{
			get { return mShowHelpTop; }
			set { this.CheckUpdateData("showHelpTop", ref mShowHelpTop, value); }
		}
		
		[DataObservable] public bool isMoving { get; private set; }
		#endregion
		
		#region Public methods
		/// <summary>
		/// Preview for the inspector button that does nothing while playing. It applies
		/// centerPosition directly, pushes it to the layout camera and reprojects every UIProjector
		/// in the editor.
		/// </summary>
		public void EditorMoveTo()
		{
			if(!Application.isPlaying)
			{
				UpdateCenter();
				UIMainLayoutCamera layoutCamera = FindObjectOfType<UIMainLayoutCamera>();
				if(layoutCamera) layoutCamera.ChangedCenterPosition(this);

				var projectors = FindObjectsOfType<UIProjector>();
				foreach(var p in projectors)
					p.ProjectObject_Editor();
			}
		}
		
		/// <summary>
		/// In town saving is forced off, so town moves never overwrite the saved mode.
		/// </summary>
		public void MoveToTop(bool saveTarget = true, bool animate = true)
		{
			if(isInTown) saveTarget = false;
			MoveTo(1f, saveTarget, animate);
		}
		
		public void MoveToCenter(bool saveTarget = true, bool animate = true)
		{
			if(isInTown) saveTarget = false;
			MoveTo(0f, saveTarget, animate);
		}
		
		/// <summary>
		/// Does nothing in town. If the edit bar is open and the saved mode is top, it goes to the
		/// edit bar position instead of the full top.
		/// </summary>
		public void ReturnToSaved(bool animate = true)
		{
			if(isInTown) return;
			
			if(editBarOpened && status == Status.Top)
				_MoveToEditBar(true);
			else 
			_ReturnToSaved(animate);
		}
		
		public void ChangedScene()
		{
			this.UpdateData("sceneName", sceneName);
		}
		#endregion
		
		/// <summary>
		/// Waits out any running move, then animates to center without saving and waits for that to
		/// finish; meant to be yielded by a caller.
		/// </summary>
		public IEnumerator ProcessPrePlayEvent()
		{
			while(isMoving) yield return null;
			MoveToCenter(false);
			while(isMoving) yield return null;
		}
		
		/// <summary>
		/// Ends at once when the saved mode is center. Otherwise it waits out any move, returns to
		/// the saved target (or the edit bar if open) and waits again.
		/// </summary>
		public IEnumerator ProcessPostPlayEvent()
		{
			if(status == Status.Center) yield break;
			while(isMoving) yield return null;
			ReturnToSaved(true);
			while(isMoving) yield return null;
		}
		
		/// <summary>
		/// The static flag is set even in town, so a later ReturnToSaved outside town still honors
		/// it.
		/// </summary>
		public void OpenEditBar()
		{
			editBarOpened = true;
			if(isInTown) return;
			_MoveToEditBar(true);
		}
		
		public void CloseEditBar()
		{
			editBarOpened = false;
			if(isInTown) return;
			_ReturnToSaved(true);
		}
		
		/// <summary>
		/// Does nothing when the saved mode is center, so the edit bar only replaces top mode. It
		/// never saves, so the saved mode survives.
		/// </summary>
		public void _MoveToEditBar(bool animate = true)
		{
			if(savedTargetPosition == 0f) return;
			MoveTo(centerPosition_EditBar, false, animate);
		}
		
		/// <summary>
		/// Saves again, which also calls OptionManager's SaveOptions.
		/// </summary>
		public void _ReturnToSaved(bool animate = true)
		{
			MoveTo(savedTargetPosition, true, animate);
		}

		#region Monobehaviour functions
		/// <summary>
		/// Registers the static instance and tracks camera setup so mCameraView follows the latest
		/// CameraViewBase; OnDestroy undoes both and clears instance only if it is still this
		/// object.
		/// </summary>
		protected virtual void Awake()
		{
			instance = this;
			CameraViewBase.onSetupCamera.Add(OnSetupCameraView);
		}

		protected virtual void OnDestroy()
		{
			if(instance == this) instance = null;
			CameraViewBase.onSetupCamera.Remove(OnSetupCameraView);
		}
		#endregion

		protected virtual void OnSetupCameraView(CameraViewBase cameraView) { mCameraView = cameraView; }
		
		#region Protected methods
		/// <summary>
		/// The camera view is taken from the camera's parents only when onSetupCamera has not
		/// already supplied one.
		/// </summary>
		protected virtual void CheckCamera()
		{
			GameObject cameraObj = GameObject.FindGameObjectWithTag(cameraTag);
			if(cameraObj) mCamera = cameraObj.GetComponent<Camera>();
			
			if(mCamera && !mCameraView) mCameraView = mCamera.GetComponentInParent<CameraViewBase>();
		}
		
		/// <summary>
		/// Update UI's layout.
		/// </summary>
		protected virtual void UpdateCenter()
		{
			// Calculate vertical anchor pos.
			float topPosition = isInTown ? centerPosition_Top_Town : centerPosition_Top;
			
			// Example with defaults outside town: centerPosition 0.5 gives 0.53125 + 0.5 × 0.41875
			// = 0.740625.
			float centerPos = Mathf.Lerp(centerPosition_Center, topPosition, centerPosition);
			Vector2 anchorMin = new Vector2(0f, centerPos);
			Vector2 anchorMax = new Vector2(1f, centerPos);
			float alpha = Mathf.InverseLerp(alphaRange.y, alphaRange.x, centerPosition);
			
			// Set center bar anchors.
			for(int i = 0; i < centerBarList.Count; ++i)
			{
				// Center bars get zero-height anchors at centerPos, so their own size sets the bar
				// height. Top regions span from centerPos to the top, and bottom regions from the
				// bottom up to centerPos.
				RectTransform centerBar = centerBarList[i];
				if(!centerBar) continue;
				centerBar.anchorMin = anchorMin;
				centerBar.anchorMax = anchorMax;
			}
			
			// Set top bar anchors.
			for(int i = 0; i < topRegionList.Count; ++i)
			{
				RectTransform regionT = topRegionList[i];
				if(!regionT) continue;
				regionT.anchorMin = anchorMin;
				regionT.anchorMax = Vector2.one;
			}
			
			// Set bottom bar anchors.
			for(int i = 0; i < bottomRegionList.Count; ++i)
			{
				RectTransform regionT = bottomRegionList[i];
				if(!regionT) continue;
				regionT.anchorMin = Vector2.zero;
				regionT.anchorMax = anchorMax;
			}
			
			// Update toggle ui's alpha.
			for(int i = 0; i < toggleUiList.Count; ++i)
			{
				ToggleUI toggleUi = toggleUiList[i];
				// Entries without a canvas group are skipped.
				if(!toggleUi.canvasGroup) continue;
				
				if(isInTown && toggleUi.hideInTown)
					toggleUi.canvasGroup.alpha = alpha;
				else if(!isInTown && toggleUi.hideInDungeon)
					toggleUi.canvasGroup.alpha = alpha;
				else 
				toggleUi.canvasGroup.alpha = 1f;
			}
			
			// Update camera viewport.
			if(!mCamera) CheckCamera();
			// The viewport keeps full width and covers only up to centerPos, so the 3D view
			// shrinks into the lower region as the layout rises.
			if(mCamera) mCamera.rect = new Rect(Vector2.zero, anchorMax);
			
			// Update camera director
			if(mCameraView)
			{
				// Angle and distance follow the raw centerPosition, not the anchor height.
				mCameraView.setting.cameraAngle = Vector3.Lerp(centerCameraAngle, topCameraAngle, centerPosition);
				mCameraView.setting.distance = Mathf.Lerp(cameraViewDistRange.x, cameraViewDistRange.y, centerPosition);
			}
			
			onChangeCenterPosition.Invoke(this);
			mLastCenterPosition = centerPosition;
		}
		#endregion
		
		/// <summary>
		/// The parameter shadows the static property, hence the qualified assignment below. A saved
		/// move calls SaveOptions every time.
		/// </summary>
		private void MoveTo(float targetPosition, bool saveTarget = true, bool animate = true)
		{
			// Set property
			UIMainLayout.targetPosition = targetPosition;
			if(saveTarget)
			{
				savedTargetPosition = targetPosition;
				OptionManager.instance.SaveOptions();
			}
			
			if(mCurrentProcess != null) StopCoroutine(mCurrentProcess);
			
			if(animate)
			{
				mCurrentProcess = StartCoroutine(ProcessCenterPosition(targetPosition));
			}
			else 
			{
				centerPosition = targetPosition;
				
				UpdateCenter();
				// A stopped animation never reached EndMove and leaves isMoving set; this clears
				// it and restores post effects.
				if(isMoving) EndMove();
				this.UpdateData("currentStatus", currentStatus);
				RefreshHelp();
			}
		}
		
		#region Move process
		/// <summary>
		/// Duration scales with distance: 0 to 1 at speed 1 takes one second. It uses unscaled
		/// time, so a zero time scale does not stall it. If the target equals the current value,
		/// the loop is skipped and BeginMove and EndMove run back to back.
		/// </summary>
		protected virtual IEnumerator ProcessCenterPosition(float targetPosition)
		{
			float startPosition = centerPosition;
			float duration = Mathf.Abs(targetPosition - centerPosition) / centerPositionSpeed;
			float elapsed = 0f;
			
			BeginMove();
			while(elapsed < duration)
			{
				yield return null;
				elapsed += Time.unscaledDeltaTime;
				
				centerPosition = Mathf.Lerp(centerPosition, targetPosition, elapsed / duration);
				UpdateCenter();
			}
			// Snaps exactly to the target so currentStatus's exact comparisons match afterwards.
			centerPosition = targetPosition;
			UpdateCenter();
			EndMove();
		}
		
		/// <summary>
		/// Post effects stay disabled for the whole move; currentStatus now reports None, and
		/// RefreshHelp hides both help flags.
		/// </summary>
		protected virtual void BeginMove()
		{
			isMoving = true;
			for(int i = 0; i < PostEffects.instanceList.Count; ++i)
				PostEffects.instanceList[i].DisableEffects();
			
			this.UpdateData("currentStatus", currentStatus);
			this.UpdateData("sceneName", sceneName);
			
			RefreshHelp();
		}
		
		protected virtual void EndMove()
		{
			// Clearing the handle marks the layout idle for ToggleMap and ToggleEditBar.
			mCurrentProcess = null;
			for(int i = 0; i < PostEffects.instanceList.Count; ++i)
				PostEffects.instanceList[i].RefreshEffects();
			
			isMoving = false;
			
			this.UpdateData("currentStatus", currentStatus);
			this.UpdateData("sceneName", sceneName);
			
			RefreshHelp();
		}
		#endregion
		
		/// <summary>
		/// Top help shows when centered and either the console option is off or in town. Otherwise
		/// center help shows. Both are hidden while moving.
		/// </summary>
		public void RefreshHelp()
		{
			if(isMoving)
			{
				showHelpTop = false;
				showHelpCenter = false;
				return;
			}
			if(currentStatus == Status.Center && (!OptionManager.instance.showConsole || isInTown))
			{
				showHelpTop = true;
				showHelpCenter = false;
				return;
			}
			showHelpTop = false;
			showHelpCenter = true;
		}
		
		/// <summary>
		/// While animating, the choice follows the saved mode because centerPosition is mid-way.
		/// When idle it follows the current position, so from the edit bar it goes to center.
		/// </summary>
		public void ToggleMap()
		{
			if(mCurrentProcess != null)
			{
				if(savedTargetPosition == 0f)
					MoveToTop();
				else 
				MoveToCenter();
			}
			else 
			{
				if(centerPosition == 0f)
					MoveToTop();
				else 
				MoveToCenter();
			}
		}
		
		/// <summary>
		/// Ignored while animating. From the edit bar it returns to the saved target and saves it
		/// again; otherwise it moves to the edit bar without saving.
		/// </summary>
		public void ToggleEditBar()
		{
			if(mCurrentProcess != null) return;
			
			if(centerPosition == centerPosition_EditBar)
				MoveTo(savedTargetPosition);
			else 
			MoveTo(centerPosition_EditBar, false);
		}
	}
}
