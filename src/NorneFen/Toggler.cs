/*
 * Shows or hides its own GameObject, its direct children or a Selectable's interactability from an
 * on/off state that can be inverted or forced off. In play mode it initializes once, at the
 * lifecycle point chosen by executeTime, by applying defaultShow. Toggle records the state and
 * then offers it to an IToggleController, which can claim it. If the controller does not claim it,
 * Toggle applies the state through _Toggle; when tweenDebut is set, a hide waits for the tween's
 * callback first. Update counts down autoDisableDelay after a switch on and then switches the
 * toggler off.
 */
using UnityEngine;

// Toggler
namespace NorneFen {
	[ExecuteInEditMode]
	public class Toggler : DataContainer {
		#region declare
		public enum ExecuteTime {
			None,
			Awake,
			Start,
			FirstUpdate,
		}
		/// <summary>
		/// None means no lifecycle handler initializes it, so Initialize must be called from
		/// elsewhere, for example by a TogglerGroup.
		/// </summary>
		public ExecuteTime executeTime = ExecuteTime.Awake;
		public bool hideInEditorMode;
		public bool showInOnlyEditor;
		public bool defaultShow = false;
		public bool inverse = false;
		public bool _debug = false;
		public bool destroyWhenOff = false;
		public bool destroyWhenNoChild = false;
		// option
		public bool toggleSelf = true;
		public UnityEngine.UI.Selectable selectable;
		public NorneFen.UI.iTweenDebut tweenDebut;
		// instigator
		public object instigator = null;
		public IToggleController controller = null;
		public float autoDisableDelay = 0;
		/// <summary>
		/// Seconds left before the automatic switch off; zero means no countdown is running.
		/// </summary>
		private float mAutoDisableRemain = 0;
		/// <summary>
		/// Holds the caller's checkDestroy between tweenDebut.Hide and its completion callback.
		/// </summary>
		private bool mCheckDestroyOnHide = true;

		/// <summary>
		/// The state after inverse and showInOnlyEditor have been applied; it is stored even when a
		/// controller takes over.
		/// </summary>
		private bool mIsOn = false;
		public bool isOn { get { return mIsOn; } }
		public bool initialized { get; private set; }
		public bool initializing { get; private set; }
		#endregion

		#region Test
		[EditorButton("TestToggle")]
		public bool testToggle;

		public void TestToggle() {
			this.Toggle(!isOn);
		}
		#endregion

		#region core
		protected virtual void OnInitialize() {
			if (_debug) LogMon.Log("Toggler.OnIntialize() : " + UnityUtil.GetHierarchyPath(this.transform));
			if (Application.isPlaying) {
				// checkDestroy is false, so an object that starts hidden with destroyWhenOff set
				// is not destroyed during initialization.
				Toggle(defaultShow, true, false);
			}
		}

		public void Initialize() {
			if (!Application.isPlaying) return ;

			// The initializing flag stops re-entry: a TogglerGroup's Toggle calls Initialize while
			// its own OnInitialize is still running.
			if (this.initialized || this.initializing) return ;
			
			this.initializing = true;
			if (_debug) LogMon.Log("Toggler (" + this.name + ") Initialize()");
			OnInitialize();
			this.initializing = false;
			this.initialized = true;
			
		}
		#endregion

		#region MonoBehaviour Handlers
		protected virtual void Awake() {
			// A component that is disabled at Awake does not initialize here.
			if (!this.enabled) return;
			if (_debug) LogMon.Log("Toggler (" + this.name + ") Awake()");

			if (Application.isPlaying && executeTime == ExecuteTime.Awake) {
				this.Initialize();
			}
		}
		protected virtual void Start() { 
			if (Application.isPlaying && executeTime == ExecuteTime.Start) {
				this.Initialize();
			}
		}
		protected virtual void Update() {
			if (!Application.isPlaying) return ;

			if (!initialized && Application.isPlaying && executeTime == ExecuteTime.FirstUpdate) {
				this.Initialize();
			}
			// childCount
			if (destroyWhenNoChild && this.transform.childCount == 0) {
				Destroy(this.gameObject);
			}

			// autoDisable
			if (mAutoDisableRemain > 0f) {
				// Clamping at zero makes the equality test below fire on the one frame that
				// crosses the limit, e.g. 0.05 remaining with a deltaTime of 0.1 gives 0.
				mAutoDisableRemain = Mathf.Max(0f, mAutoDisableRemain - Time.deltaTime);
				if (mAutoDisableRemain == 0f) {
					// Passing inverse cancels the inversion inside Toggle, so the result is always
					// off.
					this.Toggle(inverse);
				}
			}
		}

		protected virtual void OnDestroy() {
			initialized = false;
		}

		/// <summary>
		/// These replay the lifecycle for a pooled object; clearing initialized lets Initialize run
		/// again on reuse.
		/// </summary>
		protected virtual void InstantiateFromCache() {
			Awake();
			Start();
		}
		protected virtual void OnReturnToCache() {
			OnDestroy();
		}
		#endregion

		public void Toggle(bool on) {
			Toggle(on, true, true);
		}

		/// <summary>
		/// Steps run in this order: invert, force off for showInOnlyEditor, record the state,
		/// consult the controller, apply, then set or clear the countdown.
		/// </summary>
		public void Toggle(bool on, bool checkController, bool checkDestroy = true) {
			if (inverse) {
				on = !on;
			}
			if (showInOnlyEditor) {
				on = false;
			}
			if (_debug) {
				if (on) LogMon.Log("Toggler (" + name + ") is On");
				else LogMon.Log("Toggler (" + name + ") is Off");
			}
			mIsOn = on;

			if (checkController && controller != null) {
				if (controller as Toggler == this) {
					// A self-controller would call back into this toggler without end.
					throw new System.Exception("Toggler.Toggle() error : contoller is this !!!");
				}

				// A claimed toggle returns early, so nothing is applied here and the countdown is
				// left as it was.
				if (controller.Toggle(on, this)) {
					return ;
				}
			}

			// A show activates before its tween plays, and a hide plays its tween before
			// deactivating, so the object stays visible during either animation.
			if (tweenDebut) {
				if (on) {
					_Toggle(checkDestroy);
					tweenDebut.Show();
				}
				else {
					mCheckDestroyOnHide = checkDestroy;
					tweenDebut.Hide(OnHideDebut);
				}
			}
			else {
				_Toggle(checkDestroy);
			}

			if (on && autoDisableDelay > 0f) {
				mAutoDisableRemain = autoDisableDelay;
			}
			else {
				mAutoDisableRemain = 0f; 
			}
		}

		private void OnHideDebut(NorneFen.UI.iTweenDebut debut) {
			// Passes on the caller's checkDestroy, so a hide that asked not to check the
			// destroy-when-off setting does not destroy after its tween either.
			_Toggle(mCheckDestroyOnHide);
		}
		/// <summary>
		/// The branches run in priority order: the Selectable, then destroy-when-off, then self
		/// activation, then the children. Each branch reads isOn rather than a parameter.
		/// </summary>
		protected virtual void _Toggle(bool checkDestroy) {
			if (selectable) {
				selectable.interactable = isOn;
			}
			else if (checkDestroy && !isOn && destroyWhenOff) {
				Destroy(this.gameObject);
			}
			else if (toggleSelf) {
				this.gameObject.SetActive(isOn);
				// instigator
				if (isOn && instigator != null) {
					// The instigator is sent only to direct children, and only on a switch on.
					for (var i = 0; i < transform.childCount; ++i) {
						var child = transform.GetChild(i);
						child.gameObject.SendMessage("OnInstigator", instigator, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			else {
				// With toggleSelf off, this object stays as it is and each direct child is
				// switched instead.
				for (var i = 0; i < transform.childCount; ++i) {
					var child = transform.GetChild(i);
					child.gameObject.SetActive(isOn);
					// instigator
					if (isOn && instigator != null) {
						child.gameObject.SendMessage("OnInstigator", instigator, SendMessageOptions.DontRequireReceiver);	
					}
				}
			}
		}
	}
}
