/*
 * Adds an actor layer to a scene object, binding together scene membership, a visual resource
 * loaded on demand, optional Character, Item and Structure components, an optional path mover and
 * a single-slot action runner. Setting the scene reparents the root transform and notifies the old
 * and new scenes, the resource and listeners. Loading parents the resource under the actor, then
 * sizes the collider, builds the UI and informs the components. Actions start at once when the
 * actor is idle and otherwise wait in a FIFO queue that ExecuteNext drains. ActorEnum maps enum
 * values to actions through actionSet.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

namespace NorneFen.GDK
{
	#region [class] : ActorResRef
	/// <summary>
	/// Closed, serializable subtype of the generic reference, so it can be stored as a serialized
	/// field, as _actorResRef is below.
	/// </summary>
	[System.Serializable]
	public class ActorResRef : ResourceRef<ActorResBase>
	{
		public ActorResRef() {}
	}
	#endregion .....................................................................................

	#region [class] : ActorBase
	public abstract class ActorBase : DataContainer, ISceneObject
	{
		/// <summary>
		/// Cap on mActionHistory; once an eleventh entry is added, the oldest one is dropped.
		/// </summary>
		public const int MAX_ACTION_HISTORY = 10;

		string mObjectName;
		public string objectName { get { return mObjectName; } set { mObjectName = value; } }

		/// <summary>
		/// Kept in step with mSceneId by the scene setter, which rewrites the id on every change.
		/// </summary>
		Scene mScene;

		public abstract EnumInfo enumInfo { get; }

		[DataObservable]
		public Scene scene
		{
			set
			{
				// Runs in this order: swap the field, sync the id, detach from the old scene,
				// attach or reparent, publish sceneId, tell the resource, fire onChangeScene and
				// finally dirty the character.
				if (debug)
					LogMon.Log("ActorBase.set_scene : oldScene (" + (mScene ? mScene.templateName : string.Empty) + ") newScene (" + (value ? value.templateName : string.Empty) + ")");

				if (mScene == value)
					return;

				Scene oldScene = mScene;
				mScene = value;
				mSceneId = mScene ? mScene.templateId : Guid.Empty;

				if(oldScene && oldScene.RemoveObject(this) == false)
					LogMon.LogError("ActorBase.set_scene() error : Actor (" + name + ") Scene.RemoveObject() returns FALSE !!!", this);

				if(mScene)
				{
					rootTransform.SetParent(mScene.transform);
					mScene.AddObject(this);
				}
				else if (SceneManager.instance)
				{
					// oldScene cannot be null here, because a null-to-null assignment already
					// returned at the equality check. The root is reparented only while it still
					// sits under the old scene or has no parent, so a root that was moved
					// elsewhere stays where it is.
					if(rootTransform.parent == oldScene.transform || rootTransform.parent == null)
						rootTransform.SetParent(SceneManager.instance.transform);
				}

				// Publishes the getter value, which is the new scene's templateId, or Guid.Empty
				// once the scene is cleared.
				this.UpdateData("sceneId", sceneId);
				if(actorRes)	actorRes._ChangedScene(oldScene);

				mOnChangeScene.Invoke(this, oldScene);

				if(character)	character.MakeDirty();
			}
			get
			{
				return mScene;
			}
		}

		Guid mSceneId;

		[DataObservable]
		public Guid sceneId
		{
			set
			{
				// Compares against the getter, which prefers the live scene's id over the stored
				// one.
				if(sceneId == value)
					return;

				mSceneId = value;
				// If the actor has no scene and the lookup yields none, the scene setter returns
				// early and mSceneId keeps the requested id. If the actor had a scene, clearing it
				// resets mSceneId to Guid.Empty.
				if(mSceneId == Guid.Empty)
					scene = null;
				else if(SceneManager.instance)
					scene = SceneManager.instance.GetLoadedScene(mSceneId);
				else
					scene = null;
			}
			get
			{
				return scene ? scene.templateId : mSceneId;
			}
		}

		public SceneRes sceneRes { get { return scene ? scene.sceneRes : null; } }
		/// <summary>
		/// True only when both the per-actor flag and the global debug mode are on.
		/// </summary>
		public bool debug { get { return _debug && AppManager.debugMode; } }
		public bool _debug = false;

		public ActorBase parent;

		public Character character;
		public Item item;
		public Structure structure;

		public ActorUI uiObject { get; private set; }
		public ActorUI uiObjectPrefab;
		public Vector3 uiObjectOffset = new Vector3(0f, 0.5f, 0f);
		public ObjectContainerBase_M actionSet;

		[SerializeField]
		Collider _collider;

		public string debugInfo { get { return templateInstance == null ? name : templateInstance.debugInfo; } }

		/// <summary>
		/// Checked in the order character, item, structure; the first one present wins, and
		/// templateInstance below uses the same order.
		/// </summary>
		public virtual ITemplateBase template
		{
			get
			{
				if(character)	return character;
				if(item)		return item;
				if(structure)	return structure;
				return null;
			}
		}

		public virtual ITemplateInstanceBase templateInstance
		{
			get
			{
				if(character)	return character;
				if(item)		return item;
				if(structure)	return structure;
				return null;
			}
		}

		public virtual Guid instanceId { get { return templateInstance == null ? Guid.Empty : templateInstance.instanceId; } }

		[SerializeField]
		float _radius = 0.5f;

		public virtual float radius
		{
			set { _radius = value; }
			// A resource, whether stored or only referenced, overrides the serialized value, so
			// the setter has no visible effect while actorRes exists.
			get { return actorRes ? actorRes.radius : _radius; }
		}
		/// <summary>
		/// Without a resource, radius is multiplied by the larger of the x and z lossy scales;
		/// radius 0.5 at scale (2,1,3) gives 1.5.
		/// </summary>
		public virtual float scaledRadius { get { return actorRes ? actorRes.scaledRadius : radius * Mathf.Max(transform.lossyScale.x, transform.lossyScale.z); } }
		public float objectRadius { get { return scaledRadius; } }

		[SerializeField]
		float _height = 2f;

		public virtual float height
		{
			set { _height = value; }
			get { return actorRes ? actorRes.height : _height; }
		}
		public virtual float scaledHeight { get { return actorRes ? actorRes.scaledHeight : _height * transform.lossyScale.y; } }
		public float objectHeight { get { return scaledHeight; } }

		public PathMoverBase pathMover { get; private set; }
		public Collider collider
		{
			get
			{
				// An attached path mover supplies the collider, and the serialized _collider is
				// then ignored.
				if(pathMover)
					return pathMover.collider;
				else
					return _collider;
			}
		}

		/// <summary>
		/// Walks up the parent chain until it reaches an actor with no parent.
		/// </summary>
		public ActorBase root { get { return parent ? parent.root : this; } }

		public ActorResRef _actorResRef = new ActorResRef();
		public virtual ActorResRef actorResRef { get { return _actorResRef; } }

		/// <summary>
		/// Becomes true only after SetLoaded stores a resource, while actorRes can still return the
		/// referenced resource when this is false.
		/// </summary>
		public bool isLoaded { get { return mActorRes != null; } }
		ActorResBase mActorRes;

		public ActorResBase actorRes { get { if (mActorRes) return mActorRes; else return actorResRef.resource; } }

		/// <summary>
		/// The setter does nothing without both a resource and a UI object. When showing, it copies
		/// the prefab's layer onto the UI hierarchy.
		/// </summary>
		public bool isVisibleUi { get { return uiObject && uiObject.gameObject.activeSelf; } set { if (actorRes) if (uiObject) { uiObject.gameObject.SetActive(value); if(value && uiObjectPrefab) NorneFen.Util.Generic.SetLayer(uiObject.transform, uiObjectPrefab.gameObject.layer); } } }

		List<string> mActionHistory = new List<string>();
		public string previousAction
		{
			get
			{
				if(mActionHistory.Count == 0) return string.Empty;
				return mActionHistory[mActionHistory.Count-1];
			}
		}

		ActionInstanceBase mCurrentAction;
		public ActionInstanceBase currentAction
		{
			private set
			{
				// In debug mode the outgoing action is logged before it is replaced ("null" when
				// there was none, "none" when it has no action), so previousAction returns the
				// action that was just superseded.
				if (mCurrentAction == value)
					return;

				if(AppManager.debugMode)
				{
					if(mCurrentAction == null) mActionHistory.Add("null");
					else if(!mCurrentAction.action) mActionHistory.Add("none");
					else mActionHistory.Add(mCurrentAction.action.actionName);

					while(mActionHistory.Count > MAX_ACTION_HISTORY)
						mActionHistory.RemoveAt(0);
				}
				mCurrentAction = value;
			}
			get
			{
				return mCurrentAction;
			}
		}

		public bool isVisible
		{
			set
			{
				// Toggles the resource's GameObject, not the actor's; with no resource it is a
				// no-op and reads false.
				if (actorRes && actorRes.gameObject.activeSelf != value)
					actorRes.gameObject.SetActive(value);
			}
			get
			{
				return actorRes && actorRes.gameObject.activeSelf;
			}
		}

		/// <summary>
		/// A root actor uses the path mover's transform when one is attached and its own otherwise;
		/// child actors always defer to their root.
		/// </summary>
		public virtual Transform rootTransform { get { return root == this ? (pathMover ? pathMover.transform : transform) : root.rootTransform; } }

		public virtual Vector3 position
		{
			set
			{
				// A NaN in any component resets the whole vector to zero.
				if (float.IsNaN(value.x) || float.IsNaN(value.y) || float.IsNaN(value.z))
					value = Vector3.zero;

				// Child actors move their own transform, while roots move rootTransform. The
				// getter always reads rootTransform, so for a child it returns the root's
				// position.
				Transform workTransform = parent ? transform : rootTransform;

				if (workTransform.position == value)
					return;

				workTransform.position = value;
				// Only reached when the position actually changed.
				if (character)
					character.MakeDirty(60f);
			}
			get
			{
				return rootTransform.position;
			}
		}

		public virtual Quaternion rotation
		{
			set
			{
				if (rootTransform.rotation == value)
					return;

				rootTransform.rotation = value;
			}
			get
			{
				return rootTransform.rotation;
			}
		}

		#region ==================================================================================
		//	이벤트

		EventDelegates2<ISceneObject, Scene> mOnChangeScene = new EventDelegates2<ISceneObject, Scene>();
		public EventDelegates2<ISceneObject, Scene> onChangeScene { get { return mOnChangeScene; } }

		public EventDelegates1<ActionInstanceBase> onExecuteAction = new EventDelegates1<ActionInstanceBase>();
		public EventDelegates1<ActionInstanceBase> onEndAction = new EventDelegates1<ActionInstanceBase>();
		public EventDelegates1<ActionInstanceBase> onStopAction = new EventDelegates1<ActionInstanceBase>();
		public EventDelegates1<ActionInstanceBase> onExecutedAction = new EventDelegates1<ActionInstanceBase>();
		public EventDelegates1<ActionInstanceBase> onEndedAction = new EventDelegates1<ActionInstanceBase>();
		public EventDelegates1<ActionInstanceBase> onStoppedAction = new EventDelegates1<ActionInstanceBase>();
		protected virtual void OnExecuteAction(ActionInstanceBase actionInstance) {}
		protected virtual void OnEndAction(ActionInstanceBase actionInstance) {}
		protected virtual void OnStopAction(ActionInstanceBase actionInstance) {}
		protected virtual void OnExecutedAction(ActionInstanceBase actionInstance) {}
		protected virtual void OnEndedAction(ActionInstanceBase actionInstance) {}
		protected virtual void OnStoppedAction(ActionInstanceBase actionInstance) {}
		#endregion

		#region ==================================================================================
		//	Queue

		List<ActionInstanceBase> mActionQueue = new List<ActionInstanceBase>();
		/// <summary>
		/// Entries are appended at the end and taken from index 0, in FIFO order.
		/// </summary>
		public bool hasNextAction { get { return mActionQueue.Count > 0; } }

		public bool isDestroying { get; protected set; }
		#endregion

		#region ==================================================================================
		//	Mono.

		public virtual void SetupComponents()
		{
			// Fills only the references left empty, from the same GameObject, then links each
			// component found back to this actor.
			if (!_collider)
				_collider = GetComponent<Collider>();

			if (!character)
				character = GetComponent<Character>();
			if (character)
				character.actor = this;

			if (!item)
				item = GetComponent<Item>();
			if (item)
				item.actor = this;

			if (!structure)
				structure = GetComponent<Structure>();
			if (structure)
				structure.actor = this;
		}

		[EditorButtonAttribute(parentMember="SetupComponents")]
		public bool setup;
		
		protected virtual void Awake ()
		{
			// Components must be resolved first, because SetupCollider checks character before
			// showing the debug capsule.
			SetupComponents();
			SetupCollider();
		}

		protected virtual void OnEnable ()
		{
			// Re-running Execute with the current instance passes its "same instance" check, so
			// the action is checked again and its coroutine is started again. If there is no
			// current action, the queue is drained instead.
			if(currentAction != null)
				Execute(currentAction);

			if(currentAction == null)
				ExecuteNext();
		}

		protected virtual void InstantiateFromCache() {}

		GameObject mDebugCapsule;

		protected virtual void OnReturnToCache()
		{
			// Also destroys the debug capsule, which Release leaves in place.
			Release();
			if(mDebugCapsule)
			{
				Destroy(mDebugCapsule);
				mDebugCapsule = null;
			}
		}

		protected virtual void OnDestroy() 
		{
			// Set before Release so that Unload skips returning the resource and UI to the object
			// cache.
			isDestroying = true;

			Release();
			uiObject = null;
		}
		protected virtual void Release()
		{
			// Queued actions are disposed including non-cancellable ones, and then the current
			// action. Clearing the scene fires onChangeScene before Unload runs. The action events
			// are cleared, but onChangeScene listeners are kept.
			ClearQueuedActions(true);
			if(currentAction != null)
				currentAction.DisposeActionInstance("Actor.Release");
			currentAction = null;
			mActionHistory.Clear();

			scene = null;
			Unload();
			mActorRes = null;

			onExecuteAction.Clear();
			onEndAction.Clear();
			onStopAction.Clear();
			onExecutedAction.Clear();
			onEndedAction.Clear();
			onStoppedAction.Clear();
		}
		#endregion

		#region ==================================================================================
		//	Load/Unload

		public virtual void OnLoadedScene()
		{
			Load();
		}

		public virtual void OnUnloadedScene()
		{
			Unload();
		}

		public ActorResBase Load() { return Load(true); }
		public ActorResBase Load(bool instantiate)
		{
			// A second call returns the stored resource without loading again.
			if (isLoaded)
				return mActorRes;

			if (debug)
				LogMon.Log("ActorBase.Load() : actor (" + name + ") load resource (" + actorResRef.resourcePath + "," + actorResRef.resourceName + ")", this);

			// Without instantiation, the loaded resource is returned but not stored, so isLoaded
			// stays false.
			if (!instantiate)
				return actorResRef.LoadResource(instantiate);

			SetLoaded(actorResRef.LoadResource(instantiate));
			return mActorRes;
		}

		public void SetLoaded(ActorResBase actorRes)
		{
			// A null argument only clears the field; it does not unload anything.
			mActorRes = actorRes;
			if(mActorRes)
			{
				if(!mActorRes.gameObject.activeSelf)
					mActorRes.gameObject.SetActive(true);

				mActorRes.actor = this;
				// The resource goes under the actor's own transform, not rootTransform, at zero
				// local offset and rotation.
				mActorRes.transform.SetParent(transform);
				mActorRes.transform.localPosition = Vector3.zero;
				mActorRes.transform.localRotation = Quaternion.identity;

				// Gives the resource the current scene; the scene setter supplies the previous one
				// instead.
				mActorRes._ChangedScene(scene);

				// Runs after parenting, so the collider is sized from the new resource's scaled
				// dimensions. The hooks, UI and component callbacks follow, and visibility is
				// switched on last.
				SetupCollider();

				OnLoaded();
				SetupActorUI();
				if(character)
					character.Loaded();
				if(item)
					item.Loaded();

				isVisible = true;
			}
		}

		public IEnumerator LoadAsync(bool instantiate = true)
		{
			if(debug)
				LogMon.Log("ActorBase.LoadAsync() : actor (" + name + ") load resource (" + actorResRef.resourcePath + "," + actorResRef.resourceName + ")", this);

			// Drives the inner enumerator by hand and yields each of its values, so the calling
			// coroutine waits exactly as the load does. Unlike Load, it does not check isLoaded
			// first.
			var load = actorResRef.LoadResourceAsync(instantiate);
			while(load.MoveNext())
				yield return load.Current;

			if(instantiate == false)		yield break;
			if(actorResRef.resource)		SetLoaded(actorResRef.resource);
		}

		public void Unload()
		{
			if(debug)
				LogMon.Log("ActorBase.Unload() : actor (" + name + ") load resource (" + actorResRef.resourcePath + "," + actorResRef.resourceName + ")", this);

			// The back-link is cleared before the resource is returned to the cache.
			if (mActorRes)
			{
				mActorRes.actor = null;
				if(!isDestroying)
					ObjectCacheManager.Destroy(mActorRes.gameObject);
				mActorRes = null;
			}
			// Releases the reference even when nothing was stored, for example after Load(false).
			actorResRef.UnloadResource();

			if (uiObject)
			{
				uiObject.actor = null;
				if(!isDestroying)
					ObjectCacheManager.Destroy(uiObject.gameObject);
				uiObject = null;
			}

			// OnUnloaded and the character's Unloaded run even when nothing was loaded, as happens
			// when Release calls this.
			OnUnloaded();
			if(character)
				character.Unloaded();
		}

		#endregion

		public virtual void SetupActorUI()
		{
			// The UI object is created at most once, under the actor's transform; an existing one
			// is only linked back to this actor again.
			if (uiObjectPrefab && !uiObject)
			{
				Transform rootRes = transform;
				uiObject = ObjectCacheManager.instance.InstantiateComponent<ActorUI>(uiObjectPrefab, rootRes, true);
			}

			if (uiObject)
				uiObject.actor = this;
		}

		public virtual void SetupCollider()
		{
			// A path mover sizes its own collider. Otherwise only a capsule collider is adjusted,
			// with its center at half height: a scaledHeight of 2 gives center (0,1,0).
			if(pathMover)
				pathMover.SetupCollider();
			else
			{
				CapsuleCollider capsuleCollider = collider as CapsuleCollider;
				if(capsuleCollider)
				{
					capsuleCollider.center = Vector3.up * scaledHeight / 2f;
					capsuleCollider.height = scaledHeight;
					capsuleCollider.radius = scaledRadius;
				}
			}

			// This only ever shows the capsule and never hides it.
			if(character && CharacterManager.instance.showDebugCapsule)
				ShowDebugCapsule(true);
		}
		
		protected virtual void OnLoaded() {}
		protected virtual void OnUnloaded() {}

		#region ==================================================================================
		//	PathMover

		public void AttachPathMover(PathMoverBase pathMoverPrefab)
		{
			if(pathMoverPrefab)
			{
				// The prefab is disabled before instantiation, and the new mover is enabled only
				// after it has taken the actor's parent and local pose, adopted the actor as its
				// child and been linked to it. From then on, rootTransform returns the mover.
				pathMoverPrefab.enabled = false;
				PathMoverBase newPathMover = ObjectCacheManager.instance.InstantiateComponent<PathMoverBase>(pathMoverPrefab, null, true);
				newPathMover.transform.SetParent(transform.parent);
				newPathMover.transform.localPosition = transform.localPosition;
				newPathMover.transform.localRotation = transform.localRotation;
				newPathMover.transform.localScale = transform.localScale;

				transform.SetParent(newPathMover.transform);
				pathMover = newPathMover;
				newPathMover.actor = this;
				newPathMover.name = pathMoverPrefab.name + " (" + name + ")";
				newPathMover.enabled = true;
			}
		}

		public void RemovePathMover()
		{
			if(!pathMover)
				return;
			// SetParent keeps the world pose here, so the actor stays where the mover had placed
			// it.
			transform.SetParent(pathMover.transform.parent);
			pathMover.actor = null;
			pathMover.enabled = false;
			ObjectCacheManager.Destroy(pathMover.gameObject);
			pathMover = null;
		}
		#endregion

		#region ==================================================================================
		//	Action

		public void _OnExecuteAction(ActionInstanceBase actionInstance)
		{
			// Each relay runs the virtual hook first, then the character's controller if there is
			// one, then the public event; the five relays below follow the same order.
			OnExecuteAction(actionInstance);
			if(character && character.controller)
				character.controller.OnExecuteAction(actionInstance);
			onExecuteAction.Invoke(actionInstance);
		}
		public void _OnEndAction(ActionInstanceBase actionInstance)
		{
			OnEndAction(actionInstance);
			if(character && character.controller)
				character.controller.OnEndAction(actionInstance);
			onEndAction.Invoke(actionInstance);
		}
		public void _OnStopAction(ActionInstanceBase actionInstance)
		{
			OnStopAction(actionInstance);
			if(character && character.controller)
				character.controller.OnStopAction(actionInstance);
			onStopAction.Invoke(actionInstance);
		}
		public void _OnExecutedAction(ActionInstanceBase actionInstance)
		{
			OnExecutedAction(actionInstance);
			if(character && character.controller)
				character.controller.OnExecutedAction(actionInstance);
			onExecutedAction.Invoke(actionInstance);
		}
		public void _OnEndedAction(ActionInstanceBase actionInstance)
		{
			OnEndedAction(actionInstance);
			if(character && character.controller)
				character.controller.OnEndedAction(actionInstance);
			onEndedAction.Invoke(actionInstance);
		}
		public void _OnStoppedAction(ActionInstanceBase actionInstance)
		{
			OnStoppedAction(actionInstance);
			if(character && character.controller)
				character.controller.OnStoppedAction(actionInstance);
			onStoppedAction.Invoke(actionInstance);
		}

		protected virtual void LateUpdate()
		{
		}

		public bool Execute(ActionInstanceBase actionInstance)
		{
			// A null instance is rejected with a warning.
			if(actionInstance == null)
			{
				LogMon.LogWarning("ActorBase.Execute() warning : actionInstance is null !!!");
				return false;
			}

			// While a different action runs, the instance is queued and true is returned without
			// checking whether it can execute; the check happens later, when ExecuteNext pulls it.
			if(currentAction != null && currentAction != actionInstance)
			{
				mActionQueue.Add(actionInstance);
				actionInstance.OnAddedToQueue();
			}
			else
			{
				// forceTest bypasses the executability check.
				if (!actionInstance.forceTest && !actionInstance.action.IsExecutable(this, actionInstance.target, actionInstance.arg))
					return false;

				if(debug)
					LogMon.Log(string.Format("ActorBase.Execute() : {0}", actionInstance.debugInfo), this);

				currentAction = actionInstance;

				// On an inactive object, the action becomes current without starting; OnEnable
				// starts it later.
				if(gameObject.activeInHierarchy)
				{
					if(actionInstance.action.animateOnExecute)
					{
						if(actorRes && actorRes.actorAnimator)
							actorRes.actorAnimator.ExecuteAction(actionInstance);
					}

					StartCoroutine(actionInstance.action._ProcessExecute(actionInstance));
				}
			}

			return true;
		}

		public void ExecuteNext()
		{
			if(debug)
				LogMon.Log("ActorBase.ExecuteNext() : " + debugInfo, this);

			// The current action is disposed unconditionally, so this must only be called once
			// that action is finished with.
			if(currentAction != null)
				currentAction.DisposeActionInstance("ActorBase.ExecuteNext1");
			currentAction = null;

			// Since currentAction is now null, Execute never re-queues here. Entries that fail are
			// disposed and the next one is tried, and the loop stops at the first one that starts.
			while(mActionQueue.Count > 0)
			{
				ActionInstanceBase actionInstanceByFIFO = mActionQueue[0];
				mActionQueue.RemoveAt(0);
				actionInstanceByFIFO.OnRemovedFromQueue();

				if(Execute(actionInstanceByFIFO) == false)
					actionInstanceByFIFO.DisposeActionInstance("ActorBase.ExecuteNext2");
				else
					return;
			}

			if(currentAction == null && actorRes && actorRes.actorAnimator)
				actorRes.actorAnimator.OnIdle();
		}

		public void LookAt(Transform target) { rootTransform.LookAt(target, Vector3.up); }
		public void LookAt(Vector3 target) { rootTransform.LookAt(target, Vector3.up); }

		public void ClearActions(bool force = false, bool includeNonCancellable = false)
		{
			// Only the queue is cleared here. The current action is asked to Stop and stays
			// current until its own ending path runs.
			ClearQueuedActions(includeNonCancellable);

			if(currentAction != null)
				currentAction.action.Stop(currentAction, force);
		}

		public void ClearQueuedActions(bool includeNonCancellable = false)
		{
			// The i-- after RemoveAt re-reads the shifted slot. For [A cancellable, B], A is
			// removed, i goes to -1 and then to 0, and B is checked next.
			for(int i=0; i<mActionQueue.Count; ++i)
			{
				var status = mActionQueue[i];
				if(includeNonCancellable || status.cancellable)
				{
					mActionQueue.RemoveAt(i--);
					status.OnRemovedFromQueue();
					status.DisposeActionInstance("ActorBase.ClearQueueActions1");
				}
			}
		}

		public ActionInstanceBase FindQueuedAction(Predicate<ActionInstanceBase> predicate)
		{
			// Searches only the queue, never the current action, and returns the first match in
			// FIFO order.
			for(int i=0; i<mActionQueue.Count; ++i)
				if(predicate(mActionQueue[i]))
					return mActionQueue[i];
			return null;
		}
		#endregion

		#region ==================================================================================
		//	DebugCapsule

		public void ShowDebugCapsule(bool show)
		{
			// Does nothing when the capsule's existence already matches show; otherwise an
			// existing capsule is destroyed, which is the hide case.
			if (show == (mDebugCapsule ? true : false))
				return;
			if(mDebugCapsule)
			{
				Destroy(mDebugCapsule);
				mDebugCapsule = null;
				return;
			}

			// The primitive's collider is removed so the visual does not collide.
			mDebugCapsule = GameObject.CreatePrimitive(PrimitiveType.Capsule);
			Collider collider = mDebugCapsule.GetComponent<Collider>();
			if(collider)
				Destroy(collider);

			// Uses the unscaled height and radius, because parenting under the actor's transform
			// applies its scale. A path mover's colliderScale multiplies both.
			float height = this.height;
			float radius = this.radius;
			if(pathMover && pathMover.collider)
			{
				height *= pathMover.colliderScale;
				radius *= pathMover.colliderScale;
			}

			mDebugCapsule.transform.SetParent(transform);
			mDebugCapsule.transform.localPosition = new Vector3(0f, height / 2f, 0f);
			// Unity's capsule primitive is 2 units tall with radius 0.5, so radius 0.5 and height
			// 2 give scale (1,1,1).
			mDebugCapsule.transform.localScale = new Vector3(radius/ 0.5f, height/2f, radius / 0.5f);
		}
		#endregion


		#region ==================================================================================
		//	ISceneObject

		GameObject ISceneObject.gameObject { get { return gameObject; } }
		Transform ISceneObject.transform { get { return transform; } }
		#endregion
	}
	#endregion

	#region [class] : ActorEnum<T>
	/// <summary>
	/// Looks actions up by enum value in actionSet, cast to ActionSetEnum&lt;T&gt;.
	/// </summary>
	public abstract class ActorEnum<T> : ActorBase
	where T : struct, IComparable, IConvertible, IFormattable
	{
		EnumInfo mEnumInfo;
		public override EnumInfo enumInfo
		{
			get
			{
				// Resolved once and cached on first access.
				if(mEnumInfo == null)
					mEnumInfo = EnumInfo.GetEnumInfo(typeof(T));
				return mEnumInfo;
			}
		}

		[DataObservable]
		public T currentActionType
		{
			get
			{
				// Gives default(T) when idle; otherwise it casts the current action to
				// ActionEnum<T>.
				if(currentAction == null) return default(T);
				return (currentAction.action as ActionEnum<T>).actionType;
			}
		}

		//	조건적 조회
		public bool IsExecutable(T actionType, ActorBase target, object arg)
		{
			// Returns false when there is no action set or no action for the value; otherwise it
			// defers to the action's own check.
			if(!actionSet)
				return false;

			var actionBase = (actionSet as ActionSetEnum<T>).GetObject(actionType);
			if(!actionBase)
				return false;

			return actionBase.IsExecutable(this, target, arg);
		}

		public T testAction;
		public ActorBase testTarget;

		[EditorButtonAttribute(parentMember="ExecuteTestAction")]
		public bool executeTestAction;

		public void ExecuteTestAction()
		{
			// Clears everything, including non-cancellable actions, and force-stops the current
			// action before running the test action.
			ClearAndExecute(testAction, testTarget, null, true, true);
		}

		public ActionInstanceBase TestExecute(T actionType, ActorBase target, object arg)
		{
			if(debug)
				LogMon.Log("ActorBase.TestExecute() : actor(" + name + ") actionType(" + actionType.ToString() + ") target(" + (target ? target.name : "<null>") + ") arg(" + (arg != null ? arg.ToString() : "<null>") + ")", this);

			// Unlike Execute, this skips the up-front check and sets forceTest, so Execute's own
			// check is bypassed as well. When busy, the instance is queued all the same.
			if(!actionSet)	return null;

			var actionBase = (actionSet as ActionSetEnum<T>).GetObject(actionType);
			if(!actionBase)	return null;

			var actionInstance = actionBase.NewActionInstance();
			actionInstance.Setup(actionBase, this, target, arg);
			actionInstance.forceTest = true;

			if(Execute(actionInstance) == false)
			{
				actionInstance.DisposeActionInstance("TextExecute");
				return null;
			}

			return actionInstance;
		}

		public ActionInstanceBase Prepare(T actionType, ActorBase target, object arg)
		{
			// Builds and sets up an instance without queuing or running it; a caller that never
			// executes it must dispose of it.
			if(!actionSet)	return null;

			var actionBase = (actionSet as ActionSetEnum<T>).GetObject(actionType);
			if(!actionBase)	return null;

			var actionInstance = actionBase.NewActionInstance();
			actionInstance.Setup(actionBase, this, target, arg);

			return actionInstance;
		}

		public ActionInstanceBase Execute(T actionType, ActorBase target, object arg = null)
		{
			if(debug)
				LogMon.Log("ActorBase.Execute() : actor(" + name + ") actionType(" + actionType.ToString() + ") target(" + (target ? target.name : "<null>") + ") arg(" + (arg != null ? arg.ToString() : "<null>") + ")", this);

			if(!actionSet)	return null;

			var actionBase = (actionSet as ActionSetEnum<T>).GetObject(actionType);
			if(!actionBase)	return null;

			// Checked up front only when idle; a busy actor queues the instance, and the check
			// runs when ExecuteNext pulls it.
			if(currentAction == null)	//	바쁘지 않다면 조건검사
				if (actionBase.IsExecutable(this, target, arg) == false)
					return null;

			var actionInstance = actionBase.NewActionInstance();
			actionInstance.Setup(actionBase, this, target, arg);

			if(Execute(actionInstance) == false)
			{
				actionInstance.DisposeActionInstance("ActorEnum.Execute");
				return null;
			}

			return actionInstance;
		}

		public ActionInstanceBase ClearAndExecute(T actionType, ActorBase target = null, object arg = null, bool force = false, bool includeNonCancellable = false)
		{
			// Even when the instance cannot be prepared, the existing actions are still cleared.
			var actionInstance = Prepare(actionType, target, arg);
			if(actionInstance == null)
			{
				ClearActions(force, includeNonCancellable);
				return null;
			}

			if(ClearAndExecute(actionInstance, force, includeNonCancellable) == false)
			{
				actionInstance.DisposeActionInstance("ActorEnum.ClearAndExecute");
				return null;
			}

			return actionInstance;
		}

		public bool ClearAndExecute(ActionInstanceBase actionInstance, bool force, bool includeNonCancellable = false)
		{
			// The queue is cleared first. When busy, Execute then queues the new instance behind
			// any non-cancellable entries that remain; when idle, it starts the instance at once.
			ClearQueuedActions(includeNonCancellable);

			if(Execute(actionInstance) == false)
				return false;

			// True only when the new instance was queued, so the running action is stopped with
			// the given force; when idle, the new instance is already current and nothing is
			// stopped.
			if(currentAction != null && currentAction != actionInstance)
				currentAction.action.Stop(currentAction, force);

			return true;
		}
	}
	#endregion
}
