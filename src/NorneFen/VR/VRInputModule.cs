/*
 * Drives Unity UI and physics pointer events from a gaze ray cast through the center of the eye
 * texture or screen, instead of from a mouse position. Each Process call can recenter tracking,
 * then lets mouse motion rotate the eye transform, then has HandleLook raycast and track the
 * handler being looked at, then has HandleSelection turn the submit button or a dwell timeout into
 * click, down and up events. HandleLook writes mCurrentLookAtHandler and handlerType, and
 * HandleSelection reads them; a press copies the looked-at handler into mCurrentSelectHandler,
 * which later up events target. Awake must run before any hover, because it builds the sound table
 * those events index. SetupVr runs once Camera.main exists and again after every scene load, to
 * find the eye by tag.
 */
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace NorneFen.VR
{
	public class VRInputModule : PointerInputModule
	{
		/// <summary>
		/// In Click mode the submit button fires events; in Hover mode a click fires once after the
		/// gaze has rested lookAtTime seconds on one handler.
		/// </summary>
		public enum Mode
		{
			Click,
			Hover,
		}

		/// <summary>
		/// Only the first instance to run Awake is stored, and OnDestroy clears it only when it is
		/// that same instance.
		/// </summary>
		private static VRInputModule mInstance;
		public static VRInputModule instance { get { return mInstance; } }

		/// <summary>
		/// The integer values index the second dimension of mSounds, so None is 0, Button is 1 and
		/// Object is 2.
		/// </summary>
		public enum HandlerType
		{
			None,
			Button,
			Object,
		}

		public Mode mode = Mode.Click;
		protected PointerEventData mPointerEventData;
		public PointerEventData pointerEventData { get { return mPointerEventData; } }
		/// <summary>
		/// Button events receive handlers that carry a Selectable; Object events receive any other
		/// handler.
		/// </summary>
		public EventDelegates1<GameObject> onHoverButton = new EventDelegates1<GameObject>();
		public EventDelegates1<GameObject> onUnhoverButton = new EventDelegates1<GameObject>();
		public EventDelegates1<GameObject> onClickButton = new EventDelegates1<GameObject>();
		public EventDelegates1<GameObject> onPointerDownButton = new EventDelegates1<GameObject>();
		public EventDelegates1<GameObject> onPointerUpButton = new EventDelegates1<GameObject>();
		public EventDelegates1<GameObject> onHoverObject = new EventDelegates1<GameObject>();
		public EventDelegates1<GameObject> onUnhoverObject = new EventDelegates1<GameObject>();
		public EventDelegates1<GameObject> onClickObject = new EventDelegates1<GameObject>();
		public EventDelegates1<GameObject> onPointerDownObject = new EventDelegates1<GameObject>();
		public EventDelegates1<GameObject> onPointerUpObject = new EventDelegates1<GameObject>();
		/// <summary>
		/// onClickNothing receives the object that was selected before it was cleared; onClickClear
		/// fires instead when nothing was selected.
		/// </summary>
		public EventDelegates1<GameObject> onClickNothing = new EventDelegates1<GameObject>();
		public EventDelegates0 onClickClear = new EventDelegates0();

		protected GameObject mCurrentLookAtHandler;
		/// <summary>
		/// Set only when a click starts and kept until the next one, so up events reach the pressed
		/// object even after the gaze has moved.
		/// </summary>
		private GameObject mCurrentSelectHandler;
		protected HandlerType handlerType = HandlerType.None;

		public string clickInputButton = "Submit";
		public string clickCancelButton = "Cancel";
		public string clickRecenterButton = "Recenter";

		/// <summary>
		/// An absolute realtime, set to now plus lookAtTime whenever the handler changes; for
		/// example, lookAtTime 1.5 at time 10 makes the dwell click due after 11.5.
		/// </summary>
		protected float mCurrentLookAtHandlerClickTime;
		/// <summary>
		/// A value of zero or less, such as the default -1, turns off dwell clicks, because
		/// HandleSelection requires lookAtTime &gt; 0.
		/// </summary>
		public float lookAtTime = -1;
		public VRCursor eyeCursorPrefab;
		protected VRCursor mEyeCursor;
		public virtual VRCursor eyeCursor => mEyeCursor;

		[Serializable]
		public class UISound
		{
			public VRInputModule.UIEvent uiEvent;
			public VRInputModule.HandlerType handlerType;
			public AudioClip audioClip;
		}
		public List<UISound> uiSounds = new List<UISound>();

		public enum UIEvent
		{
			Hover,
			Unhover,
			Click
		}
		/// <summary>
		/// Indexed by [UIEvent, HandlerType], so a click on a button reads mSounds[2, 1]; a cell
		/// may hold several sounds, and all of them play.
		/// </summary>
		protected List<UISound>[,] mSounds;

		[Serializable]
		public class Simulation
		{
			[NonSerialized]
			public Vector2 mousePosition;
			public bool simulateMouse = true;
			public float mouseSensitivity = 1.0f;
			public bool ignoreWhileButtonDown = true;
			public bool ignoreWhileShiftDown = true;
		}
		public Simulation simulation = new Simulation();

		[NonSerialized]
		public bool checkEyeRay = true;
		[NonSerialized]
		public bool refreshEye = false;

		protected List<RaycastResult> mRaycastResults = new List<RaycastResult>();

		/// <summary>
		/// Has three outcomes: a default result when no EventSystem exists, the live module's last
		/// gaze hit when an instance exists, and otherwise a one-off center-screen raycast.
		/// </summary>
		public static RaycastResult GetRaycastResult()
		{
			if (!EventSystem.current)
			{
				return default(RaycastResult);
			}
			if (instance)
			{
				return instance.pointerEventData != null ? instance.pointerEventData.pointerCurrentRaycast : default(RaycastResult);
			}
			PointerEventData pevd = new PointerEventData(EventSystem.current);
			if (XRSettings.enabled)
			{
				// Integer division gives the center pixel; for example, an eye texture 1440 wide
				// gives x = 720.
				pevd.position = new Vector2(XRSettings.eyeTextureWidth / 2, XRSettings.eyeTextureHeight / 2);
			}
			else
			{
				pevd.position = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
			}
			pevd.delta = Vector2.zero;
			List<RaycastResult> res = new List<RaycastResult>();
			EventSystem.current.RaycastAll(pevd, res);
			return BaseInputModule.FindFirstRaycast(res);
		}

		public string vrEyeTag = "MainCamera";
		private Transform mVrEye;
		public Transform vrEye
		{
			get { return mVrEye; }
			set
			{
				if (mVrEye == value)
					return;
				mVrEye = value;
			}
		}
		protected List<Transform> assistCameras = new List<Transform>();

		public virtual bool isCursorVisible
		{
			get { return eyeCursor && eyeCursor.gameObject.activeSelf; }
			set
			{
				if (!eyeCursor)
					return;
				if (eyeCursor.gameObject.activeSelf == value)
					return;
				eyeCursor.gameObject.SetActive(value);
			}
		}

		protected bool mIsClear = false;
		/// <summary>
		/// True only after a press on nothing found no selection to clear, and only while the gaze
		/// rests on no handler.
		/// </summary>
		public bool isClear { get { return mIsClear && !mCurrentLookAtHandler; } }

		protected override void Awake()
		{
			base.Awake();

			if (mInstance == null)
			{
				mInstance = this;
			}

			if (pointerEventData == null)
				mPointerEventData = new PointerEventData(eventSystem);

			if (eyeCursorPrefab)
				mEyeCursor = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<VRCursor>(eyeCursorPrefab, transform, true);

			// With three events and three handler types this builds nine empty lists, and then
			// each configured sound is added to the cell that matches it.
			int soundsEventLength = Enum.GetValues(typeof(UIEvent)).Length;
			int soundsHandlerLength = Enum.GetValues(typeof(HandlerType)).Length;
			mSounds = new List<UISound>[soundsEventLength, soundsHandlerLength];
			for (int i = 0; i < soundsEventLength; i++)
			{
				for (int j = 0; j < soundsHandlerLength; j++)
				{
					mSounds[i, j] = new List<UISound>();
				}
			}

			foreach (var sound in uiSounds)
			{
				var soundList = mSounds[(int)sound.uiEvent, (int)sound.handlerType];
				soundList.Add(sound);
			}

			// The coroutine handles the first scene once a main camera exists, and sceneLoaded
			// repeats the setup for later scenes; OnDestroy removes this subscription.
			SceneManager.sceneLoaded += OnSceneLoaded;
			StartCoroutine("OnMainCamera");
		}

		protected override void Start()
		{
			base.Start();
			InitSimulationMouse();
		}

		protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			InitSimulationMouse();
			SetupVr();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (mInstance == this)
			{
				mInstance = null;
			}
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}

		protected virtual bool ButtonDown(string buttonName)
		{
			return Input.GetButtonDown(buttonName);
		}

		protected virtual bool ButtonUp(string buttonName)
		{
			return Input.GetButtonUp(buttonName);
		}

		public virtual void SetupVr()
		{
			// An eye that is already assigned is kept, so assist cameras are collected once per eye.
			if (!vrEye && !string.IsNullOrEmpty(vrEyeTag))
			{
				GameObject go = GameObject.FindGameObjectWithTag(vrEyeTag);
				if (go)
				{
					vrEye = go.transform;
					assistCameras.Clear();
					if (!go.GetComponent<PhysicsRaycaster>())
						LogMon.LogError("VREye has Not PhysicsRaycaster");
					if (go.transform.parent)
					{
						// The eye's sibling cameras (and the parent's own, if it has one) become
						// assist cameras, which UpdateSimulation later turns to match the eye.
						Camera[] cams = go.transform.parent.GetComponentsInChildren<Camera>();
						for (int i = 0; i < cams.Length; i++)
						{
							if (cams[i].transform != vrEye.transform)
								assistCameras.Add(cams[i].transform);
						}
					}
				}
			}

			// Resets the baseline so the first UpdateSimulation after setup sees no delta and does
			// not jump the eye.
			simulation.mousePosition = new Vector2(Input.mousePosition.x / UnityEngine.Screen.width, Input.mousePosition.y / UnityEngine.Screen.height);
		}

		public virtual void InitSimulationMouse()
		{
			if (simulation.simulateMouse)
			{
			}
		}

		public override void Process()
		{
			// Checked before checkEyeRay, so recentering still works while gaze handling is off.
			if (ButtonDown(clickRecenterButton))
			{
				InputTracking.Recenter();
			}

			UpdateSimulation();

			// When gaze is off, mouse simulation still turns the eye, but hover state stays as it
			// is and no clicks fire.
			if (!checkEyeRay)
				return;

			HandleLook();
			HandleSelection();
		}

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder("<b>Pointer Input Module of type: </b>");
			sb.Append(GetType());
			sb.AppendLine();
			sb.AppendLine("IsPointerOverGameObject : ");
			sb.Append(eventSystem.IsPointerOverGameObject().ToString());
			sb.AppendLine("FirstSelectedGameObject : ");
			sb.Append(eventSystem.firstSelectedGameObject ? eventSystem.firstSelectedGameObject.name : string.Empty);
			sb.AppendLine("CurrentSelectedGameObject : ");
			sb.Append(eventSystem.currentSelectedGameObject ? eventSystem.currentSelectedGameObject.name : string.Empty);
			if (pointerEventData == null)
				return sb.ToString();
			sb.AppendLine(pointerEventData.ToString());
			return sb.ToString();
		}

		public void SetLastSelectedObjectNothing()
		{
			ClickNothing();
		}

		protected virtual void HandleLook()
		{
			if (pointerEventData == null)
				mPointerEventData = new PointerEventData(eventSystem);

			// Fake a pointer event with a screen position since we're not really a screen-space
			// pointer.

			if (XRSettings.enabled)
			{
				// The pointer stays at the view center every frame, so all aiming comes from where
				// the eye transform faces.
				pointerEventData.position = new Vector2(XRSettings.eyeTextureWidth / 2, XRSettings.eyeTextureHeight / 2);
			}
			else
			{
				pointerEventData.position = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
			}
			pointerEventData.delta = Vector2.zero;

			mRaycastResults.Clear();
			eventSystem.RaycastAll(pointerEventData, mRaycastResults);

			// Removes hits on Selectables that are not interactable, so whatever lies behind a
			// disabled button can become the first hit.
			CheckRaycastResults(mRaycastResults);

			RaycastResult rayCastResult = BaseInputModule.FindFirstRaycast(mRaycastResults);

			pointerEventData.pointerCurrentRaycast = rayCastResult;


			// Climbs from the entered object to the nearest ancestor that implements any event
			// system handler interface.
			GameObject eventHandler = ExecuteEvents.GetEventHandler<IEventSystemHandler>(pointerEventData.pointerEnter);

			// Setting refreshEye replays unhover and hover for the same handler and restarts the
			// dwell timer.
			if (mCurrentLookAtHandler != eventHandler || refreshEye)
			{
				if (refreshEye)
					refreshEye = false;

				if (mCurrentLookAtHandler)
					Unhover(handlerType);

				handlerType = HandlerType.None;

				mCurrentLookAtHandler = eventHandler;

				if (mCurrentLookAtHandler)
				{
					Selectable checkSelectable = mCurrentLookAtHandler.GetComponent<Selectable>();
					if (checkSelectable != null)
					{
						handlerType = HandlerType.Button;
					}
					else
					{
						handlerType = HandlerType.Object;
					}
				}

				// Also runs when the gaze moves to nothing, so sounds set for the None handler
				// type play at that moment.
				Hover(handlerType);

				mCurrentLookAtHandlerClickTime = Time.realtimeSinceStartup + lookAtTime;
			}

			// The base module sends the standard enter and exit events to the UI.
			ProcessMove(pointerEventData);


			if (eyeCursor)
			{
				eyeCursor.vrObject = eventHandler;

				Vector3 cursorPosition = rayCastResult.worldPosition;
				// On a hit, the screen point is turned into world space and pushed along the
				// camera's forward axis by the hit distance. On a miss, the cursor sits at the far
				// clip plane straight ahead of the eye; with a far plane of 1000 it is 1000 units
				// away.
				if (rayCastResult.gameObject && Camera.main)
				{
					cursorPosition = Camera.main.ScreenToWorldPoint(rayCastResult.screenPosition);
					cursorPosition += Camera.main.transform.forward * rayCastResult.distance;
				}
				else if (vrEye && Camera.main)
				{
					cursorPosition = vrEye.position + vrEye.rotation * Vector3.forward * Camera.main.farClipPlane;
				}
				eyeCursor.transform.position = cursorPosition;
			}
		}

		private IEnumerator OnMainCamera()
		{
			while (!Camera.main)
				yield return null;

			SetupVr();
		}

		protected virtual void HandleSelection()
		{
			if (mCurrentLookAtHandler != null)
			{
				if (mode == Mode.Click)
				{
					// A press sends click and down in the same frame, and a release sends only up.
					if (ButtonDown(clickInputButton))
					{
						mIsClear = false;
						mCurrentSelectHandler = mCurrentLookAtHandler;
						eventSystem.SetSelectedGameObject(mCurrentSelectHandler);

						PointerClick(handlerType);
						PointerDown(handlerType);

						PlayClickSound();
					}
					else if (ButtonUp(clickInputButton))
					{
						PointerUp(handlerType);
					}
				}
				else if (lookAtTime > 0 && (mode == Mode.Hover) && Time.realtimeSinceStartup > mCurrentLookAtHandlerClickTime)
				{
					mIsClear = false;
					mCurrentSelectHandler = mCurrentLookAtHandler;
					eventSystem.SetSelectedGameObject(mCurrentSelectHandler);

					PointerClick(handlerType);

					PlayClickSound();
					// Positive infinity stops this handler from clicking again until the gaze
					// leaves it and the timer is reset.
					mCurrentLookAtHandlerClickTime = float.PositiveInfinity;
				}
			}
			else
			{
				// With the gaze on nothing, a press clears the selection. A release still sends up
				// and deselect to the last pressed object, but handlerType is None here, so no
				// listener fires.
				if (ButtonDown(clickInputButton))
				{
					ClickNothing();
				}
				else if (ButtonUp(clickInputButton))
				{
					PointerUp(handlerType);
				}
			}
		}

		protected void CheckRaycastResults(List<RaycastResult> list)
		{
			// Filters the mRaycastResults field itself, which is the list HandleLook passes in.
			mRaycastResults.RemoveAll(x =>
			{
				Selectable selectable = x.gameObject.GetComponent<Selectable>();
				if (selectable)
				{
					return !selectable.IsInteractable();
				}
				return false;
			});
		}

		private void ClickNothing()
		{
			if (eventSystem.currentSelectedGameObject)
			{
				var temp = eventSystem.currentSelectedGameObject;
				eventSystem.SetSelectedGameObject(null);
				onClickNothing.Invoke(temp);
			}
			else
			{
				mIsClear = true;
				onClickClear.Invoke();
			}
		}

		public override bool IsPointerOverGameObject(int pointerId)
		{
			// Ignores pointerId and reports only whether the gaze rests on a handler.
			return mCurrentLookAtHandler ? true : false;
		}

		/// <summary>
		/// Turns mouse motion, measured as a fraction of the screen, into eye rotation. For
		/// example, moving 0.1 of the screen width to the right with sensitivity 1 yaws the eye by
		/// 9 degrees.
		/// </summary>
		protected virtual void UpdateSimulation()
		{
			if (!vrEye || !simulation.simulateMouse)
				return;

			Vector2 oldMousePos = simulation.mousePosition;
			simulation.mousePosition = new Vector2(Input.mousePosition.x / UnityEngine.Screen.width, Input.mousePosition.y / UnityEngine.Screen.height);

			// The baseline is already updated above, so motion skipped by the button or shift
			// checks is dropped and never applied later.
			if (oldMousePos == simulation.mousePosition)
				return;

			if (simulation.ignoreWhileButtonDown && Input.GetMouseButton(0))
				return;

			if (simulation.ignoreWhileShiftDown)
			{
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					return;
			}

			Vector2 mouseDeltaPos = (simulation.mousePosition - oldMousePos);
			Vector3 mouseRot = new Vector3(-mouseDeltaPos.y, mouseDeltaPos.x, 0) * 90 * simulation.mouseSensitivity;

			vrEye.Rotate(mouseRot);
			// Re-levels the eye against world up, which removes any roll that repeated Rotate
			// calls build up.
			vrEye.LookAt(vrEye.position + vrEye.forward, Vector3.up);

			for (int i = 0; i < assistCameras.Count; i++)
			{
				assistCameras[i].localRotation = vrEye.localRotation;
			}
		}

		/// <summary>
		/// Called after mCurrentLookAtHandler is set, so listeners receive the newly looked-at
		/// handler.
		/// </summary>
		protected void Hover(HandlerType handlerType)
		{
			switch (handlerType)
			{
				case HandlerType.Button:
					onHoverButton.Invoke(mCurrentLookAtHandler);
					break;
				case HandlerType.Object:
					onHoverObject.Invoke(mCurrentLookAtHandler);
					break;
			}

			var soundList = mSounds[(int)UIEvent.Hover, (int)handlerType];
			foreach (var sound in soundList)
			{
				ManagerBase<FX.SoundManager>.instance.PlaySound(sound.audioClip, "UI");
			}
		}

		/// <summary>
		/// Called before mCurrentLookAtHandler is replaced, so listeners receive the handler the
		/// gaze is leaving.
		/// </summary>
		protected void Unhover(HandlerType handlerType)
		{
			switch (handlerType)
			{
				case HandlerType.Button:
					onUnhoverButton.Invoke(mCurrentLookAtHandler);
					break;
				case HandlerType.Object:
					onUnhoverObject.Invoke(mCurrentLookAtHandler);
					break;
			}

			var soundList = mSounds[(int)UIEvent.Unhover, (int)handlerType];
			foreach (var sound in soundList)
			{
				ManagerBase<FX.SoundManager>.instance.PlaySound(sound.audioClip, "UI");
			}
		}

		protected void PointerClick(HandlerType handlerType)
		{
			// The event bubbles up to the first ancestor that implements the click handler.
			ExecuteEvents.ExecuteHierarchy(mCurrentSelectHandler, pointerEventData, ExecuteEvents.pointerClickHandler);

			switch (handlerType)
			{
				case HandlerType.Button:
					onClickButton.Invoke(mCurrentSelectHandler);
					break;
				case HandlerType.Object:
					onClickObject.Invoke(mCurrentSelectHandler);
					break;
			}
		}

		private void PointerDown(HandlerType handlerType)
		{
			// The press also sends select, and PointerUp pairs it with deselect.
			ExecuteEvents.ExecuteHierarchy(mCurrentSelectHandler, pointerEventData, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(mCurrentSelectHandler, pointerEventData, ExecuteEvents.selectHandler);

			switch (handlerType)
			{
				case HandlerType.Button:
					onPointerDownButton.Invoke(mCurrentSelectHandler);
					break;
				case HandlerType.Object:
					onPointerDownObject.Invoke(mCurrentSelectHandler);
					break;
			}
		}

		private void PointerUp(HandlerType handlerType)
		{
			ExecuteEvents.ExecuteHierarchy(mCurrentSelectHandler, pointerEventData, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.ExecuteHierarchy(mCurrentSelectHandler, pointerEventData, ExecuteEvents.deselectHandler);

			switch (handlerType)
			{
				case HandlerType.Button:
					onPointerUpButton.Invoke(mCurrentSelectHandler);
					break;
				case HandlerType.Object:
					onPointerUpObject.Invoke(mCurrentSelectHandler);
					break;
			}
		}

		protected void PlayClickSound()
		{
			// Uses the handlerType field of the current gaze, because this method takes no
			// parameter.
			var soundList = mSounds[(int)UIEvent.Click, (int)handlerType];
			foreach (var sound in soundList)
			{
				ManagerBase<FX.SoundManager>.instance.PlaySound(sound.audioClip, "UI");
			}
		}
	}
}
