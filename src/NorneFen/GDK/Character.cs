/*
 * A networked character component ties together an actor, controller, inventory, equipment,
 * timers, buffs, signals and spawned skill instances. Awake fills in missing component references,
 * points timers, buffs and signals at this object, and InitCharacter subscribes to inventory,
 * equipment, actor and timer events. ClearCharacter undoes those subscriptions and also empties
 * buffs, timers and skill instances; it runs on destroy, on return to cache and on instance
 * removal. Position, scene, timers, name and admin level are exposed as network data, and moving
 * the character marks it dirty for resending. It can also place a copy of its actor model in front
 * of a bake camera for texture capture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Network;
using NorneFen.Event;
using NorneFen.Util;

namespace NorneFen.GDK
{
	[AddComponentMenu("NorneFen/NorneFen.GDK.Character")]
	[NetworkDataContainerBranch("Character")]
	public class Character : TemplateAndInstance<Character>,
		ITimerSetter, ITimersContainer, IRoomMember, IBuffsContainer, ISignalsContainer, ITextureBakerClient, IKeySelection
	{
		#region 상수/테이블

		/// <summary>
		/// Flag named in the characterName network data; CharacterManager passes it to MakeDirty
		/// after a rename.
		/// </summary>
		public const string NETWORK_FLAG_NAME = "Name";

		/// <summary>
		/// Keys start at 21, so the later members take 22 to 25 in order; each is cast to byte in a
		/// NetworkData attribute below.
		/// </summary>
		public enum NetworkData
		{
			Position = 21,
			SceneId,
			Timers,
			CharacterName,
			AdminLevel,
		}

		public static readonly Vector3 INVALID_POSITION = Vector3.one;

		#endregion

		#region 기본 정보

		/// <summary>
		/// Changed only through the player property, so the old and new players' character lists
		/// stay in step.
		/// </summary>
		private	Player	mPlayer;

		#endregion

		#region 외부 유닛, 컴포넌트

		public ActorBase actor;
		public CharController controller;
		public ObjectContainerBase_M _itemEquipments;
		[DataObservable] public ItemBag itemInventory;
		public Transform skillParent;

		#endregion

		#region 대인 정보

		/// <summary>
		/// Last value received through serverPosition, compared against new values to skip repeats;
		/// the getter returns the live position instead.
		/// </summary>
		protected Vector3 _serverPosition;

		#endregion

		#region 데이타 시트 정보

		[EditorButton("SetupComponents")]
		public bool setupComponents;
		[AssetGuid(typeof(Texture2D))] public string bakedTextureGuid;
		[AdvancedList] public List<ItemReferer> defaultItems = new List<ItemReferer>();
		[Template(typeof(Skill))] public List<Skill> usableSkills = new List<Skill>();
		[System.NonSerialized]
		public List<Skill> skillInstances = new List<Skill>();
		/// <summary>
		/// Copy of the actor resource made for baking; OnReleaseBakeResource destroys it.
		/// </summary>
		protected ActorResBase					mActorResForBaking;

		private Dictionary<string, ITemplateInstanceSubData> mSubDataDict = new Dictionary<string, ITemplateInstanceSubData>();
		private List<ITemplateInstanceSubData> mSubDataList = new List<ITemplateInstanceSubData>();

		private Timers _timers = new Timers();
		private	string _characterName = string.Empty;
		[AdvancedList] public List<string> defaultTimerList = new List<string>();

		#region 버프 정보

		[SerializeField]
		Buffs			_buffs = new Buffs();

		[SerializeField]
		Signals			_signals = new Signals();

		#endregion
		
		#region 화면 캡처 정보

		[SerializeField]
		PictureCameraInfo _pictureBakeInfo = new PictureCameraInfo();

		#endregion
		
		#endregion

		/// <summary>
		/// True from SetupCharacter until the next ClearCharacter or OnReturnToCache.
		/// </summary>
		public	bool	isSetup { get; private set; }

		/// <summary>
		/// Stores nothing in this base class; it only logs an error naming the timer.
		/// </summary>
		public virtual void	SetTimer(Timer timer)
		{
			LogMon.LogError("Character.SetTimer() error : can't set timer Timer (" + timer.timerName + ") !!!");
		}

		#region Character 관련

		public RoomBase room { get; set; }

		public override LoginUser loginUser {
			get
			{
				// Null when no player is attached.
				return player ? player.loginUser : null;
			}
		}

		virtual public void OnJoinRoom(RoomBase room)
		{
		}

		virtual public void OnLeaveRoom(RoomBase room)
		{
		}

		#endregion
		#region 디버그 정보

		public override string debugInfo
		{
			get
			{
				// The name is appended only when it is non-empty, e.g. ", Name : Ann".
				var n = this.characterName;
				if (string.IsNullOrEmpty(n))
					return base.debugInfo;
				return base.debugInfo + ", Name : " + n;
			}
		}

		#endregion

		#region 행동 정보

		public bool isLoaded
		{
			get { return actor.isLoaded; }
		}
		
		public Player player
		{
			get
			{
				return mPlayer;
			}
			// A repeated assignment is ignored; otherwise the old player, if any, drops this
			// character and the new one, if any, adds it, so assigning null only detaches.
			set
			{
				if (mPlayer == value)
					return;
				if (mPlayer)
					mPlayer.RemoveCharacter(this);
				mPlayer = value;
				if (mPlayer)
					mPlayer.AddCharacter(this);
			}
		}

		public	IItemEquipments	itemEquipments { get { return _itemEquipments as IItemEquipments; } }
		
		/// <summary>
		/// Falls back to this component's own transform when there is no actor.
		/// </summary>
		virtual	public	Transform	rootTransform { get { return actor ? actor.rootTransform : transform; } }

		public Vector3 position
		{
			get { return actor ? actor.position : rootTransform.position; }
			// Only the actor-less path skips an unchanged value, so with an actor MakeDirty is
			// reached even when the position did not change.
			set
			{
				if (actor)
					actor.position = value;
				else
				{
					if (rootTransform.position == value)
						return;
					rootTransform.position = value;
				}
				this.MakeDirty(60f);		// 최대 1분
			}
		}

		public Quaternion rotation {
			get { return actor ? actor.rotation : rootTransform.rotation; }
			// Unlike position, a rotation change does not mark the character dirty.
			set
			{
				if (actor)
					actor.rotation = value;
				else
				{
					if (rootTransform.rotation == value)
						return;
					rootTransform.rotation = value;
				}
			}
		}

		[NetworkData((byte)NetworkData.Position)]
		public Vector3 serverPosition
		{
			// Returns the current position, not the last received value.
			get { return position; }
			set
			{
				// Repeats are ignored; otherwise the old value goes to OnChangeServerPosition,
				// which by default moves the character there.
				if (_serverPosition == value)
					return;
				var oldServerPosition = _serverPosition;
				_serverPosition = value;
				OnChangeServerPosition(oldServerPosition);
			}
		}

		[NetworkData((byte)NetworkData.SceneId)]
		virtual public System.Guid sceneId
		{
			// Empty when there is no actor, and a value set without an actor is dropped.
			get { return actor ? actor.sceneId : System.Guid.Empty; }
			set
			{
				if (actor)
					actor.sceneId = value;
			}
		}

		[NetworkData((byte)NetworkData.Timers, true)]
		[DataObservable]
		public Timers timers
		{
			get { return _timers; }
			set
			{
				var oldValue = _timers;
				// The change event fires only when CheckUpdateData reports an update, and only if
				// the stored timers are not null.
				if (this.CheckUpdateData("timers", ref _timers, value))
				{
					// update 이전에 실행하지 않도록 조치
					if (_timers != null)
						_timers.onChangedTimers.Invoke(value);
				}
			}
		}

		[NetworkData((byte)NetworkData.CharacterName, false, false, false, NETWORK_FLAG_NAME)]
		[DataObservable]
		virtual public string characterName
		{
			get { return _characterName; }
			set
			{
				// displayName is derived from characterName, so it is published again whenever the
				// name changes.
				if (this.CheckUpdateData("characterName", ref _characterName, value))
				{
					this.UpdateData("displayName", displayName);
				}
			}
		}

		[NetworkData((byte)NetworkData.AdminLevel)]
		virtual public int adminLevel { get; set; }

		[DataObservable]
		virtual public string displayName { get { return characterName; } }

		#endregion

		#region 단위자 설정 관련

		/// <summary>
		/// Fills only references that are still unset, from this object for actor and controller
		/// and from children for inventory and equipment. The equipment child is found by the
		/// IItemEquipments interface and then cast with as, so one that is not an
		/// ObjectContainerBase_M leaves the field null.
		/// </summary>
		virtual public void SetupComponents()
		{
			if (!actor)
				actor = GetComponent<ActorBase>();
			if (!controller)
				controller = GetComponent<CharController>();
			if (!itemInventory)
				itemInventory = GetComponentInChildren<ItemBag>();
			if (itemEquipments == null)
				_itemEquipments = GetComponentInChildren(typeof(IItemEquipments)) as ObjectContainerBase_M;
		}

		#endregion

		#region 이벤트 처리

		virtual protected void OnLoaded() { }
		virtual protected void OnUnloaded() { }
		virtual protected void OnChangeInventory(ItemBag itemBag, int index, Item item)
		{
		}
		virtual protected void OnChangeEquipments(string slotName, Item oldItem, Item newItem)
		{
		}

		#endregion
		#region Unity 이벤트

		virtual protected void Awake()
		{
			// Must run before InitCharacter, which subscribes to the components found here.
			SetupComponents();
			
			this.timers.templateInstance = this;

			// 버프에게 제어되는 능력치에 설정
			buffs.owner = this;
			signals.owner = this;

			InitCharacter();
		}

		/// <summary>
		/// Points each skill's cool timer at this character as its container.
		/// </summary>
		virtual protected void Start()
		{
			InitSkills();
			
		}

		override protected void OnDestroy()
		{
			base.OnDestroy();

			// Event subscriptions are removed before the template sub data is cleared.
			ClearCharacter();
			
			TemplateInstanceExtension.ClearAllSubData(this);
		}

		#endregion
		#region 캐릭터 초기화

		/// <summary>
		/// Redoes the subscriptions that OnReturnToCache removed through ClearCharacter.
		/// </summary>
		virtual protected void InstantiateFromCache()
		{
			InitCharacter();
			InitSkills();
		}

		virtual protected void OnReturnToCache()
		{
			ClearCharacter();
			
			TemplateInstanceExtension.ClearAllSubData(this);

			isSetup = false;
		}

		/// <summary>
		/// Each Add here has a matching Remove in ClearCharacter, so the two methods must be
		/// changed together.
		/// </summary>
		virtual protected void	InitCharacter()
		{
			if (itemInventory)
				itemInventory.onChangeItem.Add(OnChangeInventory);
			if (itemEquipments != null)
				itemEquipments.onChangeEquipments.Add(OnChangeEquipments);
			if (actor)
			{
				actor.onChangeScene.Add(_ChangedScene);
				actor.onExecuteAction.Add(OnExecuteAction);
				actor.onEndAction.Add(OnEndAction);
				actor.onExecutedAction.Add(OnExecutedAction);
			}
			timers.onPlayTimer.Add(OnPlayTimer);
			timers.onCompleteTimer.Add(OnCompleteTimer);
		}

		virtual protected void	ClearCharacter()
		{
			if (itemInventory)
				itemInventory.onChangeItem.Remove(OnChangeInventory);
			if (itemEquipments != null)
				itemEquipments.onChangeEquipments.Remove(OnChangeEquipments);
			if (actor)
			{
				actor.onChangeScene.Remove(_ChangedScene);
				actor.onExecuteAction.Remove(OnExecuteAction);
				actor.onEndAction.Remove(OnEndAction);
				actor.onExecutedAction.Remove(OnExecutedAction);
			}
			// Besides unsubscribing, this empties buffs, timers and skill instances, so a cached
			// character is reused with none of them.
			if (buffs != null)
				buffs.ClearBuffs();
			if (timers != null)
			{
				timers.onPlayTimer.Remove(OnPlayTimer);
				timers.onCompleteTimer.Remove(OnCompleteTimer);
				timers.Clear();
			}

			ClearSkillInstances();

			isSetup = false;
		}

		virtual protected void InitSkills()
		{
			for (int i = 0; i < skillInstances.Count; ++i)
			{
				var skill = skillInstances[i];
				// Null entries are skipped.
				if (!skill)
					continue;
				if (skill.coolTimer != null)
					skill.coolTimer.container = this;
			}
		}

		/// <summary>
		/// Each instance is returned to SkillManager only when one exists, but the list is emptied
		/// either way.
		/// </summary>
		virtual public void ClearSkillInstances()
		{
			if (SkillManager.instance)
			{
				for (int i = 0; i < skillInstances.Count; ++i)
				{
					if (!skillInstances[i])
						continue;
					SkillManager.instance.RemoveInstance(skillInstances[i]);
				}
			}
			skillInstances.Clear();
		}

		#endregion

		#region ISystemLogger 구현

		public override void AddSystemLogValue(NetworkSystemLog systemLog, string key)
		{
			base.AddSystemLogValue(systemLog, key);

			// Adds the name under the key plus ".Name", e.g. "Owner" becomes "Owner.Name".
			if (!string.IsNullOrEmpty(_characterName))
				systemLog.AddLogValue(key + ".Name", _characterName);
		}

		#endregion

		#region Actor 이벤트 처리

		/// <summary>
		/// Action instances that implement ISignal are held in signals from execution until
		/// OnEndAction removes them.
		/// </summary>
		virtual protected void OnExecuteAction(ActionInstanceBase actionInstance)
		{
			var signal = actionInstance as ISignal;
			if (signal != null)
				signals.AddSignal(signal);
		}

		virtual protected void OnEndAction(ActionInstanceBase actionInstance)
		{
			var signal = actionInstance as ISignal;
			if (signal != null)
				signals.RemoveSignal(signal);
		}

		virtual protected void OnExecutedAction(ActionInstanceBase actionInstance)
		{
			
		}

		#endregion
		#region Timer 이벤트 처리

		virtual protected void OnPlayTimer(Timer timer)
		{
			
		}

		virtual protected void OnCompleteTimer(Timer timer)
		{

		}

		#endregion

		/// <summary>
		/// Adds each default timer by name, enables the timers, refreshes popup events through the
		/// event manager, then sets isSetup.
		/// </summary>
		virtual public void	SetupCharacter()
		{
			for (int i = 0; i < defaultTimerList.Count; ++i)
				timers.AddTimer(defaultTimerList[i]);

			timers.timerValid = true;

			SetupSignals();

			isSetup = true;
		}

		#region TemplateInstanceBase 이벤트

		/// <summary>
		/// Creates one skill instance for each template that is set, enabled and active, unless an
		/// instance with that template id already exists. Each gets a new Guid, this character as
		/// owner and skillParent, or this transform, as parent.
		/// </summary>
		override public void OnCreatedInstance()
		{
			base.OnCreatedInstance();
			for (int i = 0; i < usableSkills.Count; ++i)
			{
				var skillTemplate = usableSkills[i];
				if (!skillTemplate || !skillTemplate.enabled || !skillTemplate.gameObject.activeSelf)
					continue;
				var skillInstance = this.GetSkillInstance<Skill>(skillTemplate.templateId);
				if (skillInstance)
					continue;

				var instance = SkillManager.instance.CreateInstance(skillTemplate.templateId, System.Guid.NewGuid());
				skillInstances.Add(instance);
				instance.owner = this;
				instance.transform.SetParent(skillParent ? skillParent : transform);
			}
		}

		override public void OnRemovedInstance()
		{
			base.OnRemovedInstance();

			ClearCharacter();
		}

		/// <summary>
		/// Returns the first skill instance of type T, or null.
		/// </summary>
		public T GetSkillInstance<T>() where T : Skill
		{
			for (int i = 0; i < skillInstances.Count; ++i)
			{
				var i2 = skillInstances[i] as T;
				if (i2)
					return i2;
			}
			return null;
		}

		/// <summary>
		/// Like the overload above, but the instance's template id must also match.
		/// </summary>
		public T GetSkillInstance<T>(System.Guid templateId) where T : Skill
		{
			for (int i = 0; i < skillInstances.Count; ++i)
			{
				var i2 = skillInstances[i] as T;
				if (i2 && i2.templateId == templateId)
					return i2;
			}
			return null;
		}

		#endregion
		#region 네트워크 데이타 처리

		virtual protected void OnChangeServerPosition(Vector3 oldServerPosition)
		{
			// Going through the position setter also marks the character dirty.
			position = _serverPosition;
		}

		#endregion

		#region Scene 처리

		void _ChangedScene(ISceneObject sceneObject, Scene oldScene)
		{
			OnChangeScene(sceneObject, oldScene);
		}

		virtual protected void OnChangeScene(ISceneObject sceneObject, Scene oldScene)
		{
			// Does nothing until the character is registered with its manager; after that the
			// change is sent with no delay.
			if (!addedToManager)
				return;
			this.MakeDirty(0f);	// 한번 변경되면 재전송은 불사
		}

		#endregion

		#region 디폴트 아이템 설정

		/// <summary>
		/// Only items already registered with the manager are logged, when system logs are on, and
		/// marked dirty at once.
		/// </summary>
		virtual protected void OnSetupDefaultItem(Item itemInstance)
		{
			if (itemInstance.addedToManager)
			{
				if (useSystemLog)
					this.AddSystemLog(NetworkSystemLogLevel.Information, "SetupDefaultItem").AddLogValues(itemInstance, "Item");

				itemInstance.MakeDirty(0f);	// 한번 변경되면 재전송은 불사
			}
		}

		/// <summary>
		/// Each default item gets a new instance with a new Guid and the referer's count, is added
		/// to the inventory with the reason "DefaultItem", then goes through OnSetupDefaultItem. A
		/// failed creation is logged and skipped, and the inventory must be set.
		/// </summary>
		public void SetupDefaultItems()
		{
			var itemManager = ItemManager.instance;
			if (itemManager == null)
			{
				LogMon.LogError("Character.SetupDefaultItems() error : can't find itemManager !!!");
				return;
			}

			for (int i = 0; i < defaultItems.Count; ++i)
			{
				var referer = defaultItems[i];

				var instance = itemManager.CreateInstance(referer.templateGuid, System.Guid.NewGuid());
				if (!instance)
				{
					LogMon.LogError("Character.SetupDefaultItems() error : ItemManager.CreateInstance() failed '"+ referer.templateId + "' !!!");
					continue;
				}
				instance.itemCount = referer.itemCount;
				itemInventory.AddItem(instance, true, null, "DefaultItem");
				OnSetupDefaultItem(instance);
			}
		}

		#endregion

		#region IDataContainer 구현

		/// <summary>
		/// Marks the whole character dirty, not only its timers.
		/// </summary>
		public void MakeTimersDirty(float delay)
		{
			this.MakeDirty(delay);
		}

		#endregion

		#region Actor 관리 함수

		/// <summary>
		/// Runs the OnLoaded hook first, then loads equipped items, then tells the controller.
		/// </summary>
		public void Loaded()
		{
			OnLoaded();

			if (itemEquipments != null)
				itemEquipments.LoadItems();

			if (controller)
				controller.Loaded();
			
		}
		
		public void Unloaded()
		{
			OnUnloaded();
		}
		
		public void Load()
		{
			if (actor)
				actor.Load();
		}

		/// <summary>
		/// Forwards every value yielded by the actor's load, so the caller's coroutine waits
		/// through the same steps; without an actor it ends at once.
		/// </summary>
		public IEnumerator LoadAsync(bool instantiate = true)
		{
			if (actor)
			{
				var load = actor.LoadAsync(instantiate);
				while (load.MoveNext())
					yield return load.Current;
			}
		}
		
		public void Unload()
		{
			if (actor)
				actor.Unload();
		}

		#endregion

		#region Buff 구현
		
		virtual public Buffs buffs {
			get {
				return _buffs;
			}
		}

		#endregion
		#region Signal 구현

		virtual public Signals signals {
			get {
				return _signals;
			}
		}

		#endregion
		#region Signal 재사용

		virtual protected void SetupSignals()
		{
			var eventManager = EventManagerBase.instance;
			if (eventManager)
				eventManager.RefreshPopupEvents(this);
		}

		#endregion

		#region IBuffsContainer

		virtual public void OnAddedBuff(IBuff buff)
		{
		}

		virtual public void OnRemovedBuff(IBuff buff)
		{
		}

		#endregion

		#region IKeySelection 구현

		/// <summary>
		/// Characters are selected by template name.
		/// </summary>
		string IKeySelection.selectionKey { get { return templateName; } }
		object IKeySelection.selectionValue { get { return this; } }

		#endregion

		#region 텍스쳐 화면 캡쳐 기능 구현

		/// <summary>
		/// Only the asset GUID string is stored; the texture is looked up from it on each read.
		/// </summary>
		public Texture2D bakedTexture
		{
			get { return AssetGuidAttribute.GetAsset<Texture2D>(bakedTextureGuid); }
			set { bakedTextureGuid = AssetGuidAttribute.GetGuid(value); }
		}

		public PictureCameraInfo pictureBakeInfo { get { return _pictureBakeInfo; } }

		void ITextureBakerClient.SetBakedTexture(Texture2D texture)
		{
			bakedTexture = texture;
		}

		#endregion

		#region 텍스쳐 화면 캡쳐 준비, 해제

		/// <summary>
		/// Path separators in the template name become dots, e.g. "Npc/Guard" becomes "Npc.Guard".
		/// The actor resource is loaded with Load(false) and copied; null is returned if the load
		/// fails.
		/// </summary>
		virtual public Transform OnPrepareBakeResource(TextureBaker textureBaker)
		{
			var safeTemplateName = templateName.Replace('/', '.').Replace('\\', '.');

			pictureBakeInfo.textureName = safeTemplateName;

			var source = actor.Load(false);
			if (!source)
				return null;
			mActorResForBaking = Util.Generic.Instantiate<ActorResBase>(source);

			float halfAngle = (textureBaker.bakeCamera.fieldOfView / 2) * Mathf.Deg2Rad;
			float currAngle = (textureBaker.bakeCamera.transform.localRotation.eulerAngles.x) * Mathf.Deg2Rad;
			
			// The camera distance must fit both the radius and the half height scaled by aspect.
			// With a 60 degree field of view, tan 30 is about 0.577; radius 0.5 gives 0.87, and
			// height 2 at aspect 1 gives 1.73. The larger value, 1.73, is then multiplied by
			// distanceScale.
			var length = (mActorResForBaking.radius / Mathf.Tan(halfAngle));
			var height = (mActorResForBaking.scaledHeight / 2 / Mathf.Tan(halfAngle)) * textureBaker.bakeCamera.aspect;
			var d = Mathf.Max(height, length) * textureBaker.distanceScale;

			// Places the camera d units behind along its own rotation, raised by half the model
			// height so it looks at the model's middle.
			pictureBakeInfo.position = textureBaker.bakeCamera.transform.rotation * Vector3.back * d + Vector3.up * mActorResForBaking.scaledHeight / 2;
			mActorResForBaking.transform.position = Vector3.zero;

			return mActorResForBaking.transform;
		}

		/// <summary>
		/// Unloads the actor and destroys the copy made in OnPrepareBakeResource.
		/// </summary>
		virtual public void	OnReleaseBakeResource()
		{
			if (actor)
				actor.Unload();
			if (mActorResForBaking)
				GameObject.DestroyImmediate(mActorResForBaking.gameObject);
		}

		#endregion
	}
}
