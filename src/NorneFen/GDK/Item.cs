/*
 * Abstract base for game items that keeps a stack count, a place in an item container, and the
 * network record of both. Every count change goes through the itemCount setter, which stores the
 * value through Encrypt/ToInt32, refreshes observed values, notifies the bag and listeners, and
 * then either removes the item at zero or marks it dirty for saving. Container data received from
 * the server is stashed by property setters into the mServer fields. OnPostReceive then resolves
 * the owner and container, places the item there and clears those fields. SplitItem, StackCount
 * and MergeItems move counts between items of the same template.
 */
using NorneFen.Network;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

namespace NorneFen.GDK
{
	[NetworkDataContainerBranch("Item")]
	[AddComponentMenu("NorneFen/NorneFen.GDK.Item")]
	public abstract class Item : TemplateAndInstance<Item>, IShortcutItem, IDataContainer
	{
		/// <summary>
		/// Flags that group properties for partial saves: the container properties (owner,
		/// sub-data, index) carry NETWORK_FLAG_CONTAINER and itemCount carries NETWORK_FLAG_COUNT,
		/// and the same strings are passed to MakeDirty.
		/// </summary>
		public const string NETWORK_FLAG_CONTAINER = "Container";
		public const string NETWORK_FLAG_COUNT = "Count";

		/// <summary>
		/// Each value is cast to byte and used as the key of exactly one NetworkData attribute on
		/// the properties below.
		/// </summary>
		public enum NetworkData
		{
			ItemCount = 21,
			Position = 22,
			OwnerId = 23,
			ContainerSubDataType = 24,
			ContainerSubDataName = 25,
			ContainerSubDataIndex = 26,
			OwnerType = 27,
		}

		#region Editor Fields
		#region Public Fields
		[Localization]
		[DataObservable]
		public string description;				// 아이템 설명

		[Preview]
		[DataObservable]
		public Sprite iconSprite;

		/// <summary>
		/// Exposed read-only as productId.
		/// </summary>
		public string storeId;

		[DataObservable]
		public string storeName;

		[DataObservable]
		public string storePrice;
		#endregion Public Fields
		#endregion Editor Fields

		#region Events & Delegates
		/// <summary>
		/// Invoked with this item and the delta (new count minus old) after every effective count
		/// change; cleared in OnReturnToCache so a reused instance starts with no listeners.
		/// </summary>
		public EventDelegates2<Item, int> onChangeItemCount = new EventDelegates2<Item, int>();
		public EventDelegates1<IItemEquipments> onChangeEquipments = new EventDelegates1<IItemEquipments>(); 
		#endregion Events & Delegates

		#region Private Fields
		/// <summary>
		/// Read through sortOrder, which subclasses may override.
		/// </summary>
		[SerializeField]
		public int _sortOrder;

		/// <summary>
		/// A value of 0 means unlimited: leftStackableCount then returns int.MaxValue and
		/// MergeItems always merges fully.
		/// </summary>
		[SerializeField]
		private int _maxStackCount = 1;
		#endregion Private Fields

		#region Public Fields
		/// <summary>
		/// Delay handed to MakeDirty whenever the count changes without reaching a removal.
		/// </summary>
		public float countSaveDelay;
		public float randomWeight = 1f;
		public Vector3 equipmentScale = Vector3.one;
		#endregion Public Fields

		#region Private Fields
		/// <summary>
		/// Security int
		/// </summary>
		private ulong mItemCount;

		/// <summary>
		/// on deserialized
		/// </summary>
		protected string mServerOwnerType;
		/// <summary>
		/// The mServer fields hold values written by deserialization through the setters of
		/// ownerType, ownerId, containerSubDataType, containerSubDataName and
		/// serverItemContainerIndex; OnPostReceive consumes them.
		/// </summary>
		protected Guid mServerOwnerId;
		/// <summary>
		/// Changed only by SetItemContainer and ResetItemContainer; owner, loginUser and the typed
		/// container accessors are all derived from it.
		/// </summary>
		private IItemContainer mItemContainer;
		protected string mServerContainerSubDataType;
		protected string mServerContainerSubDataName;
		/// <summary>
		/// Set to -1 by ResetItemContainer when the item leaves its container.
		/// </summary>
		private int mItemContainerIndex;
		protected int mServerItemContainerIndex;
		#endregion Private Fields

		public abstract IItemUse itemUse { get; }

		#region Auto Property
		/// <summary>
		/// The itemCount setter reads this flag from the template, not from the instance.
		/// </summary>
		public bool removeWhenZeroCount = true;

		public virtual int sortOrder {
			get { return _sortOrder; }
		}

		[DataObservable]
		public virtual int maxStackCount {
			get { return _maxStackCount; }
		}
		#endregion Auto Property

		/// <summary>
		/// In Store
		/// </summary>
		public string productId {
			get { return storeId; }
		}

		/// <summary>
		/// In Store
		/// </summary>
		public string productTitle {
			get { return storeName; }
			set
			{
				storeName = value;
			}
		}

		/// <summary>
		/// In Store
		/// </summary>
		public string productDesc {
			get { return description; }
			set
			{
				description = value;
			}
		}

		/// <summary>
		/// In Store
		/// 표시 가격 string
		/// </summary>
		public string productPrice {
			get { return storePrice; }
			set
			{
				storePrice = value;
			}
		}

		public virtual bool isConsumable { get { return true; } }
		public virtual bool isPurchased { get { return false; } set { } }

		#region IShortcutItem Members
		/// <summary>
		/// 상속받은 클래스에서 작성할 것.
		/// </summary>
		public string shortcutType { get { return SHORTCUT_TYPE; } }
		public static readonly string SHORTCUT_TYPE = "Item";

		/// <summary>
		/// Falls back to templateId when there is no instance id, so a template-level shortcut
		/// keeps a stable id.
		/// </summary>
		public Guid shortcutId { get { return instanceId != Guid.Empty ? instanceId : templateId; } }

		// shortcut source
		public virtual IShortcutItem finalShortcut { get { return this; } }

		/// <summary>
		/// 아이콘 이미지로 쓸 Sprite
		/// </summary>
		[DataObservable]
		public Sprite shortcutIcon { get { return iconSprite; } }

		[DataObservable]
		public string shortcutCount { get { return itemCount.ToString(); } }

		/// <summary>
		/// Filled through _AddShortcut/_RemoveShortcut and emptied in OnRemovedInstance.
		/// </summary>
		List<ShortcutInfo> mShortcutList = new List<ShortcutInfo>();
		public List<ShortcutInfo> shortcutInfoList { get { return mShortcutList; } }

		public void _AddShortcut(ShortcutInfo info) { mShortcutList.Add(info); }
		public void _RemoveShortcut(ShortcutInfo info) { mShortcutList.Remove(info); }
		public void _ClearShortcults() { mShortcutList.Clear(); }

		/// <summary>
		/// 쇼트컷으로서 클릭 될 떄 발생 하는 이벤트를 핸들링 하기 위해, 함수를 작성. xml에서 이벤트를 찾아서 호출 시킴.
		/// info : Click이 발생한 ShortcutInfo.
		/// GUIDataRefresher.HandleShortcutClick를 참조할 것.
		/// </summary>
		/// <param name="info"></param>
		public void OnClick(ShortcutInfo info) {
			// A shortcut click uses the item with cooldown checking, so a click during an active
			// cooldown does nothing.
			UseItem(true);
		}
		#endregion IShortcutItem Members

		/// <summary>
		/// ICoolTimer Interface
		/// </summary>
		public Character coolTimerOwner { get { return owner as Character; } }
		public virtual void SetTimer(Timer timer) { }

		[DataObservable]
		public virtual string displayName {
			// templateName doubles as the localization key and is shown raw when no
			// LocalizationManager exists.
			get { return LocalizationManager.instance ? LocalizationManager.instance.Get(templateName) : templateName; }
		}

		[NetworkData((byte)NetworkData.ItemCount, false, false, false, "", NETWORK_FLAG_COUNT)]
		[DataSerializable]
		[DataObservable]
		public virtual int itemCount {
			// Decodes the stored value; the setter below is the only code that writes a non-zero
			// count.
			get { return mItemCount.ToInt32(); }
			set {
				// Negative input is clamped, so setting -5 stores 0 and follows the zero-count
				// path.
				value = Mathf.Max(0, value);

				int oldItemCount = itemCount;
				// An unchanged value returns early, so no events fire and nothing is marked dirty.
				if (oldItemCount == value) return;

				// Example: changing 3 to 7 gives delta 4; changing 7 to 0 gives delta -7.
				int delta = value - oldItemCount;
				mItemCount = value.Encrypt();
				// Pushes every observed value that depends on the count, because the UI reads them
				// by name.
				this.UpdateData("itemCount", value);
				this.UpdateData("displayItemCount", displayItemCount);
				this.UpdateData("shortcutCount", shortcutCount);

				if (itemBag)
				{
					itemBag.RefreshShortcutCount(templateId);
					// The shortcut count is refreshed even during network loading, but the bag's
					// change event is held back so loading is not reported as a gain or loss.
					if (!this.IsLoadingNetworkData())
						itemBag.onChangeItemCount.Invoke(itemBag, this, delta);
				}
				OnChangeItemCount(delta);
				onChangeItemCount.Invoke(this, delta);
				// Listeners have already seen the change before the item is removed at zero.
				if (itemCount == 0 && template && template.removeWhenZeroCount)
				{
					// For a read-only login user the item is only detached and dropped from
					// ItemManager locally; otherwise it is detached and its network record deleted
					// with the reason "ItemCount.Zero".
					if (loginUser != null && loginUser.readOnly)
					{
						if (itemContainer != null)
							RemoveFromContainer();
						ItemManager.instance.RemoveInstance(this);
					}
					else
					{
						if (itemContainer != null)
							RemoveFromContainer();
						this.DeleteNetworkData(true, owner, NetworkSystemLogLevel.Information, "ItemCount.Zero");
					}
				}
				else
				{
					// Items that are server data save only the count group; other items pass an
					// empty flag.
					if (networkDataStatus.isServerData)
						this.MakeDirty(countSaveDelay, false, NETWORK_FLAG_COUNT);
					else
						this.MakeDirty(countSaveDelay, false, string.Empty);
				}
				// In debug mode the GameObject name shows the count, for example templateName(5).
				if (AppManager.debugMode)
					name = templateName + "(" + itemCount + ")";
			}
		}

		[DataObservable]
		public virtual string displayItemCount {
			get {
				// Empty for a zero count and for a single unstackable item; otherwise formatted
				// with group separators, e.g. 1234 becomes "1,234" in cultures that use commas.
				if (itemCount == 0 || (itemCount == 1 && maxStackCount == 1))
					return string.Empty;
				return itemCount.ToString("N0");
			}
		}

		[DataObservable]
		public int leftStackableCount {
			// Example: max 10 with count 7 gives 3. The result is negative if the count ever
			// exceeds the max.
			get { return maxStackCount == 0 ? int.MaxValue : maxStackCount - itemCount; }
		}

		[DataObservable]
		public virtual bool isEquipped {
			// True whenever the current container implements IItemEquipments.
			get { return equipments != null; }
		}

		/// <summary>
		/// 3Depth (ItemContainer -> itemContainer -> Character)
		/// </summary>
		public ITemplateInstanceBase owner {
			// Owner is the container's templateInstance, so an item outside any container has no
			// owner and no loginUser.
			get { return itemContainer == null ? null : itemContainer.templateInstance; }
		}
		public Character ownerCharacter {
			get { return owner as Character; }
		}
		/// <summary>
		/// The getters report live values when data is sent; the setters only stash received
		/// values, so the real container changes only inside OnPostReceive.
		/// </summary>
		[NetworkData((byte)NetworkData.OwnerType, false, false, false, NETWORK_FLAG_CONTAINER)]
		public string ownerType {
			get { return owner != null ? owner.GetNetworkBranchName() : string.Empty; }
			set { mServerOwnerType = value; }
		}
		[NetworkData((byte)NetworkData.OwnerId, false, false, false, NETWORK_FLAG_CONTAINER)]
		public Guid ownerId
		{
			get { return owner != null ? owner.instanceId : Guid.Empty; }
			set { mServerOwnerId = value; }
		}

		/// <summary>
		/// itemBag, equipments and exchangeSlots are casts of this same container, and each returns
		/// null unless the container is of that type.
		/// </summary>
		public virtual IItemContainer itemContainer { get { return mItemContainer; } }
		public ItemBag itemBag { get { return itemContainer as ItemBag; } }
		public IItemEquipments equipments { get { return itemContainer as IItemEquipments; } }
		public ItemExchangeSlotsBase exchangeSlots { get { return itemContainer as ItemExchangeSlotsBase; } }
		[NetworkData((byte)NetworkData.ContainerSubDataType, false, false, false, NETWORK_FLAG_CONTAINER)]
		public string containerSubDataType
		{
			get { return itemContainer == null ? string.Empty : itemContainer.GetNetworkBranchName(); }
			set { mServerContainerSubDataType = value; }
		}
		[NetworkData((byte)NetworkData.ContainerSubDataName, false, false, false, NETWORK_FLAG_CONTAINER)]
		public string containerSubDataName
		{
			get { return itemContainer == null ? string.Empty : itemContainer.subDataName; }
			set { mServerContainerSubDataName = value; }
		}
		public virtual int itemContainerIndex
		{
			get { return mItemContainerIndex; }
			set { mItemContainerIndex = value; }
		}
		[NetworkData((byte)NetworkData.ContainerSubDataIndex, false, false, false, NETWORK_FLAG_CONTAINER)]
		public int serverItemContainerIndex
		{
			// Sends the live index, but a received index goes to mServerItemContainerIndex for
			// OnPostReceive.
			get { return itemContainerIndex; }
			set { mServerItemContainerIndex = value; }
		}

		/// <summary>
		/// isSetup turns true after SetupItem and false in OnRemovedInstance; isSettingup is true
		/// only while OnSetupItem runs.
		/// </summary>
		public bool isSetup { get; private set; }
		public bool isSettingup { get; private set; }

		[DataObservable]
		public virtual bool isEquippable { get { return false; } }

		[DataObservable]
		public virtual bool isUsable { get { return false; } }

		[DataObservable]
		public virtual float coolTime { get { return coolTimer.coolTime; } }
		[DataObservable]
		public CoolTimer coolTimer = new CoolTimer();

		/// <summary>
		/// Uses the actor's root when an actor is assigned; position reads and writes through the
		/// same choice.
		/// </summary>
		public virtual Transform rootTransform { get { return actor ? actor.rootTransform : transform; } }
		public override string debugInfo { get { return base.debugInfo + ", Count(" + itemCount + ")"; } }

		public ActorBase actor;
		public ValueContainerBase_M itemFactorContainer;

		[EditorButton("SetupComponents")]
		public bool setup;

		/// <summary>
		/// Fills actor and itemFactorContainer from the same GameObject only if they are
		/// unassigned; the setup field's editor button calls it.
		/// </summary>
		public virtual void SetupComponents()
		{
			if (!actor)
				actor = GetComponent<ActorBase>();
			if (!itemFactorContainer)
				itemFactorContainer = GetComponent<ValueContainerBase_M>();
		}

		[NetworkData((byte)NetworkData.Position)]
		public Vector3 position {
			get { return actor ? actor.position : rootTransform.position; }
			set {
				if (actor)
					actor.position = value;
				else
					rootTransform.position = value;
			}
		}

		#region Item Events (Related with Call Order)
		// <Postman Delivery Order>
		// Item.OnCreatedInstance : returned from cache
		// Item.OnPostReceive : first
		// Item.OnSetupItem : after called Item.OnPostReceive() !
		// Item.OnLoaded : after called Item.OnPostReceive() !
		// Item.OnUnloaded : called when Loaded
		// Item.OnConnected : called when Connected
		// Item.OnLoggedOut : called when Logged Out
		// Item.OnDisconnected : called when Disconnected
		// Item.OnRemovedInstance : called when removed from Cache

		// <Local Create Order>
		// OnCreatedInstance : returned from cache
		// OnSetupItem : called when created instance by factory
        // Item.OnWillLogIn : LoginUser.data.CreateInstances() different sequence... called on CreateInstance().
		// Item.OnLoaded : called when created instance by factory
		// Item.OnUnloaded : called when created instance by factory
		// Item.OnConnected : called when created instance by factory
		// Item.OnRemoved : called when removed from Cache

		protected virtual void OnSetupItem()
		{
		}
		protected virtual void OnLoaded()
		{
		}
		protected virtual void OnUnloaded()
		{
		}
		protected virtual void OnChangeOwner(ITemplateInstanceBase oldOwner)
		{
		}
		#endregion Item Events

		protected virtual bool _UseItem(bool playCoolTime)
		{
			return false;
		}
		protected virtual void Awake()
		{
		}
		protected virtual void Start()
		{
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		/// <summary>
		/// Writes the field directly instead of using the setter, so reuse from the cache fires no
		/// count events and saves nothing.
		/// </summary>
		protected virtual void InstantiateFromCache()
		{
			mItemCount = 0.Encrypt();
		}
		/// <summary>
		/// A cached item is expected to have no owner; if it still has one, a warning is logged and
		/// the item is detached with index -1 before its listeners are cleared.
		/// </summary>
		protected virtual void OnReturnToCache()
		{
			mItemCount = 0.Encrypt();

			if (owner != null)
			{
				LogMon.LogWarning("Item.OnReturnToCache() warning : item (" + debugInfo + "), owner(" + owner.debugInfo + ") must be null !!!", this);
				SetItemContainer(null, -1);
			}
			onChangeEquipments.Clear();
			onChangeItemCount.Clear();
		}
		/// <summary>
		/// Reports an error if an item coming out of the cache is still attached to an owner.
		/// </summary>
		public override void OnCreatedInstance()
		{
			base.OnCreatedInstance();

			if (owner != null)
				LogMon.LogError("Item.OnCreatedInstance() error : Item (" + debugInfo + ") has owner (" + owner.debugInfo + ") !!!", null);
		}

		/// <summary>
		/// ItemBag에 추가하지않고, 바로 인스턴스 생성 후 캐릭터가 직접 아이템을 들었을때.
		/// </summary>
		public void SetupItem(bool checkLoading = true)
		{
			// OnPostReceive passes false because it runs while network data is loading, where this
			// check would always report an error.
			if (checkLoading && this.IsLoadingNetworkData())
				LogMon.LogError("Item.SetupItem() error : Loading Network Data Item(" + debugInfo + ") !!!", null);

			isSettingup = true;
			OnSetupItem();
			isSettingup = false;
			isSetup = true;
		}
		/// <summary>
		/// ITimersUser connected();
		/// </summary>
		public void Loaded()
		{
			OnLoaded();
		}
		/// <summary>
		/// ITimersUser disconnected();
		/// </summary>
		public void Unloaded()
		{
			OnUnloaded();
		}

		/// <summary>
		/// Clears the container name, type and index but leaves the received owner id and type in
		/// place.
		/// </summary>
		protected void ResetServerContainerInfo()
		{
			mServerContainerSubDataName = null;
			mServerContainerSubDataType = null;
			mServerItemContainerIndex = -1;
		}

		/// <summary>
		/// Derived from the owner, so it is null for an item that is in no container.
		/// </summary>
		public override LoginUser loginUser
		{
			get { return owner != null ? owner.loginUser : null; }
		}

		/// <summary>
		/// deserialized
		/// </summary>
		[OnDeserialized]
		public void _OnDeserialized(StreamingContext context)
		{
			// Runs after deserialization completes and goes through OnPostReceive with a null
			// response, which counts as success.
			OnDeserialized(context);
		}
		protected virtual void OnDeserialized(StreamingContext context)
		{
			OnPostReceive(null);
		}
		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);
			// On an error response the received container info is dropped and the item's placement
			// is left as it was.
			if (response != null && response.errorCode != NetworkErrorCode.OK)
			{
				ResetServerContainerInfo();
				return;
			}

			// No owner or container on the server: the item is set up without placing it.
			if (mServerOwnerId == Guid.Empty || string.IsNullOrEmpty(mServerContainerSubDataType) || string.IsNullOrEmpty(mServerContainerSubDataName))
			{
				SetupItem(false);

				// 기존에 알고있던 아이템의 컨테이너가, 서버의 내용과 다름.
				if (mServerContainerSubDataName != null && mServerContainerSubDataType != null) // itemContainer: was not null and now is
					RemoveFromContainer();

				ResetServerContainerInfo();
				return;
			}
			// Reset before placement so the item sits at its new parent's origin.
			rootTransform.localPosition = Vector3.zero;




			// Owners are looked up only in CharacterManager, so a received owner must be a
			// registered character.
			ITemplateInstanceBase ownerInstance = CharacterManager.instance.GetInstance(mServerOwnerId);
			if (ownerInstance == null)
			{
				LogMon.LogError("Item.OnPostReceive() error : Item (" + debugInfo + ") can't find Server Owner Id (" + mServerOwnerId + ") !!!", this);
				ResetServerContainerInfo();
				return;
			}

			ITemplateInstanceSubData newSubData;
			// The container is found by sub-data name alone; the received type string is not used
			// here.
			if (!ownerInstance.subDataDict.TryGetValue(mServerContainerSubDataName, out newSubData))
			{
				LogMon.LogError("Item.OnPostReceive() error : Item (" + debugInfo + ") can't find owner's SubData(" + mServerContainerSubDataName + ") !!!", this);
				ResetServerContainerInfo();
				return;
			}

			IItemContainer serverContainer = newSubData as IItemContainer;
			if (serverContainer == null)
			{
				LogMon.LogError("Item.OnPostReceive() error : Item (" + debugInfo + ") can't cast to IItemContainer SubData(" + newSubData.debugInfo + ") !!!", this);
				ResetServerContainerInfo();
				return;
			}

			// Setup runs before placement so OnSetupItem sees the item before the container does.
			SetupItem(false);
			Item oldItem = null;
			// Within the same container only the index changes, and only when it differs from the
			// received one.
			if (serverContainer == itemContainer)
			{
				// 같은 컨테이너내에서 이동.
				if (itemContainer != null && mServerItemContainerIndex != itemContainerIndex)
					itemContainer.SetItem(this, mServerItemContainerIndex, out oldItem);
			}
			else
			{
				// A container whose data is not loaded yet is skipped here, but LoadedItem below
				// is still called.
				if (serverContainer.networkDataStatus.isLoaded) // data loaded
				{
					// AddItem is tried first; SetItem at the received index is the fallback, and
					// an error is logged only if both fail.
					if (!serverContainer.AddItem(this))
					if (!serverContainer.SetItem(this, mServerItemContainerIndex, out oldItem))
						LogMon.LogError("Item.OnPostReceive() error : Item (" + debugInfo + ") - AddItem()/SetItem() failed (" + newSubData.debugInfo + ") !!!", this);

					// An item displaced from the target slot goes to ErrorItem, which by default
					// force-adds it to the owning character's inventory.
					if (oldItem)
						oldItem.ErrorItem(ownerInstance, "OnPostReceive.OldItem", "ReceivedItem", debugInfo);
				}
			}

			if (serverContainer != null)
				serverContainer.LoadedItem(this);

			// Cleared so stale server values cannot affect a later receive.
			ResetServerContainerInfo();
		}

		/// <summary>
		/// Adds entries under the given key, e.g. key "Item" gives "Item.Count", plus
		/// "Item.Container" and "Item.ContainerIndex" when the item is in a container.
		/// </summary>
		public override void AddSystemLogValue(NetworkSystemLog systemLog, string key)
		{
			base.AddSystemLogValue (systemLog, key);

			systemLog.AddLogValue(key + ".Count", itemCount.ToString());
			if (itemContainer != null)
			{
				systemLog.AddLogValue(key + ".Container", itemContainer.subDataName);
				systemLog.AddLogValue(key + ".ContainerIndex", itemContainerIndex.ToString());
			}
		}

		/// <summary>
		/// Always logs an error. A system log entry is added only when shortMessage is non-empty,
		/// going to the owner's log when it has one and to the item's own log otherwise.
		/// StackTrace(1) leaves this method's frame out of the trace.
		/// </summary>
		public virtual void ErrorItem(ITemplateInstanceBase owner, string shortMessage, params string[] logValues)
		{
			LogMon.LogError("Item.OnErrorItem() error : Item (" + debugInfo + "), " + shortMessage + " !!!" + "\n" + JsonDotNetHelper.ToJson(logValues), this);
			if (!string.IsNullOrEmpty(shortMessage))
			{
				var stackTrace = new System.Diagnostics.StackTrace(1);
				if (owner != null && owner.useSystemLog)
				{
					owner.AddSystemLog(NetworkSystemLogLevel.Error, shortMessage, stackTrace.ToString(), logValues)
							.AddLogValues(this, "Item");
				}
				else if (useSystemLog)
				{
					this.AddSystemLog(NetworkSystemLogLevel.Error, shortMessage, stackTrace.ToString(), logValues);
				}
			}
			OnErrorItem(owner);
		}
		protected virtual void OnErrorItem(ITemplateInstanceBase owner)
		{
			// The default recovery force-adds the item to a character's inventory; owners that are
			// not characters get no recovery.
			Character character = owner as Character;
			if (character && !character.itemInventory.AddItemForce(this))
				LogMon.LogError("Item.OnErrorItem() error : Item (" + debugInfo + ") !!!", this);
		}

		private void ChangedOwner(ITemplateInstanceBase oldOwner)
		{
			// The cooldown timer follows the owner and gets null when the owner is not an
			// ITimersContainer.
			coolTimer.container = owner as ITimersContainer;
			OnChangeOwner(oldOwner);
		}

		/// <summary>
		/// Copies only the count, through the setter, so count events fire on this item.
		/// </summary>
		public virtual void CopyFrom(Item sourceItem)
		{
			itemCount = sourceItem.itemCount;
		}

		/// <summary>
		/// Fails while a cooldown is active if playCoolTime is set. The timer is captured before
		/// _UseItem runs, and only after a successful use with an existing timer is the cooldown
		/// set up and played. The base _UseItem returns false, so subclasses must override it for
		/// use to succeed.
		/// </summary>
		public bool UseItem(bool playCoolTime)
		{
			if (playCoolTime && coolTimer.isActive)
				return false;

			Timer oldTimer = coolTimer.timer;
			if (!_UseItem(playCoolTime))
				return false;

			if (playCoolTime && oldTimer != null)
			{
				coolTimer.SetupTimer();
				oldTimer.Play(true);
			}

			return true;
		}

		/// <summary>
		/// Detaches the item from shortcuts and its container and marks it as not set up.
		/// </summary>
		public override void OnRemovedInstance()
		{
			base.OnRemovedInstance();
			_ClearShortcults();

			RemoveFromContainer();

			isSetup = false;
		}

		public void ResetItemContainer(bool saveNetwork = true)
		{
			// loginUser is captured before the container is cleared, because it is reached through
			// the container.
			var login = itemContainer != null && itemContainer.templateInstance != null ? itemContainer.templateInstance.loginUser : null;

			mItemContainer = null;
			itemContainerIndex = -1;

			// When containers are stored as sub-data, no container flag is marked dirty.
			if (saveNetwork && !ItemManager.instance.useItemContainerAsSubData)
			{
				bool makeNetworkData = login != null && login.saveNetworkData;
				if (networkDataStatus.isServerData)
					this.MakeDirty(0.0f, makeNetworkData, NETWORK_FLAG_CONTAINER);
				else
					this.MakeDirty(0.0f, makeNetworkData, string.Empty, NETWORK_FLAG_CONTAINER);
			}
		}
		/// <summary>
		/// Moving within the same container only updates the index and returns true. Otherwise the
		/// item must first leave its old container, and false is returned if that removal fails.
		/// </summary>
		public bool SetItemContainer(IItemContainer newContainer, int newIndex)
		{
			// 같은 Container내에서 자리만 이동
			if (mItemContainer == newContainer)
			{
				itemContainerIndex = newIndex;
				return true;
			}

			if (mItemContainer != null && !RemoveFromContainer())
			{
				LogMon.LogError("Item.set_itemContainer error : item (" + debugInfo + "), itemContainer (" + itemContainer.debugInfo + ") can't change itemContainer to another directly, RemoveFromContainer() first !!!", this);
				return false;
			}


			// Captured before mItemContainer is overwritten so that ChangedOwner receives the
			// previous owner.
			var oldOwner = itemContainer != null ? itemContainer.templateInstance : null;

			mItemContainer = newContainer;
			itemContainerIndex = newIndex;

			if (owner != oldOwner)
				ChangedOwner(oldOwner);

			if (!ItemManager.instance.useItemContainerAsSubData)
			{
				// Whether network data is made depends on the previous owner's login user.
				bool makeNetworkData = oldOwner != null && oldOwner.loginUser != null && oldOwner.loginUser.saveNetworkData;
				if (networkDataStatus.isServerData)
					this.MakeDirty(0.0f, makeNetworkData, NETWORK_FLAG_CONTAINER);
				else
					this.MakeDirty(0.0f, makeNetworkData, string.Empty, NETWORK_FLAG_CONTAINER);
			}
			return true;
		}
		/// <summary>
		/// Returns true when there is no container; otherwise it returns the result of the
		/// container's RemoveItem.
		/// </summary>
		public bool RemoveFromContainer()
		{
			if (itemContainer != null && !itemContainer.RemoveItem(this))
			{
				LogMon.LogError("Item.RemoveFromContainer() error : Item(" + debugInfo + ") / ItemContainer(" + itemContainer.debugInfo + ") RemoveItem() failed !!!", this);
				return false;
			}
			return true;
		}

		protected virtual void OnChangeItemCount(int delta)
		{
		}

		protected virtual void OnStackedFromOther(Item other, int delta)
		{
		}
		protected virtual void OnStackedToOther(Item other, int delta)
		{
		}

		protected virtual void OnChangeItemBag(ItemBag oldBag, int oldIndex)
		{
		}

		protected virtual void OnChangeEquipments(IItemEquipments equipments)
		{
		}
		/// <summary>
		/// Refreshes isEquipped first so that the hook and listeners see the new state.
		/// </summary>
		public void ChagnedEquipments(IItemEquipments itemEquipments)
		{
			this.UpdateData("isEquipped", isEquipped);
			OnChangeEquipments(itemEquipments);
			onChangeEquipments.Invoke(itemEquipments);
		}

		/// <summary>
		/// Only the template is compared, so any two instances of one template can stack; other
		/// must not be null.
		/// </summary>
		public virtual bool IsSame(Item other)
		{
			if (template != other.template)
				return false;
			return true;
		}

		/// <summary>
		/// Returns null unless newCount is below the current count. Example: with 10 items,
		/// SplitItem(3) creates a new instance with its own Guid holding 3 and leaves 7 here. The
		/// new item is set up but placed in no container.
		/// </summary>
		public Item SplitItem(int newCount)
		{
			if (newCount >= itemCount)
				return null;

			Item newItem = ItemManager.instance.CreateInstance(templateId, Guid.NewGuid());
			newItem.CopyFrom(this);
			newItem.itemCount = newCount;
			itemCount -= newCount;

			if (owner != null && owner.useSystemLog)
			{
				owner.AddSystemLog(NetworkSystemLogLevel.Information, "SplitItem")
						.AddLogValues(this, "Item.Old")
						.AddLogValues(newItem, "Item.New");
			}
			else if (newItem.useSystemLog)
			{
				newItem.AddSystemLog(NetworkSystemLogLevel.Information, "SplitItem")
						.AddLogValues(this, "Item.Old");
			}

			newItem.SetupItem();
			return newItem;
		}

		/// <summary>
		/// Moves as much of other's count into this item as fits. Example with max 10: this 7 and
		/// other 5 give this 10 and other 2; this 7 and other 2 give 9 and 0, and other may then be
		/// removed by the zero-count rule. The hooks run before counts change, and logging happens
		/// only for a non-empty logMessage.
		/// </summary>
		public bool StackCount(Item other, string logMessage = "")
		{
			if (!IsSame(other)) return false;

			int leftStack = leftStackableCount;
			// A full stack refuses the merge and returns false.
			if (leftStack == 0) return false;

			if (other.itemCount > leftStack)
			{
				int delta = leftStack;
				OnStackedFromOther(other, leftStack);
				other.OnStackedToOther(this, leftStack);

				other.itemCount -= leftStack;
				itemCount = maxStackCount;

				if (!string.IsNullOrEmpty (logMessage))
				{
					if (owner != null && owner.useSystemLog)
					{
						owner.AddSystemLog(NetworkSystemLogLevel.Information, logMessage + ".Stack", string.Empty, "StackCount", delta.ToString())
								.AddLogValues(this, "Item")
								.AddLogValues(other, "Item.Source");
					}
					else
					{
						if (other.useSystemLog)
							other.AddSystemLog(NetworkSystemLogLevel.Information, logMessage + ".StackToOther", string.Empty, "Other", debugInfo, "StackCount", delta.ToString());
						if (useSystemLog)
							this.AddSystemLog(NetworkSystemLogLevel.Information, logMessage + ".StackFromOther", string.Empty, "Other", other.debugInfo, "StackCount", delta.ToString());
					}
				}
			}
			else
			{
				int delta = other.itemCount;
				OnStackedFromOther(other, delta);
				other.OnStackedToOther(this, delta);
				
				itemCount += other.itemCount;
				other.itemCount = 0;

				if (!string.IsNullOrEmpty (logMessage))
				{
					if (owner != null && owner.useSystemLog)
					{
						owner.AddSystemLog(NetworkSystemLogLevel.Information, logMessage + ".Stack", string.Empty, "StackCount", delta.ToString())
								.AddLogValues(this, "Item")
								.AddLogValues(other, "SourceItem");
					}
					else
					{
						if (useSystemLog)
							this.AddSystemLog(NetworkSystemLogLevel.Information, logMessage + ".StackFromOther", string.Empty, "Other", other.debugInfo, "StackCount", delta.ToString());
						if (other.useSystemLog)
							other.AddSystemLog(NetworkSystemLogLevel.Information, logMessage + ".StackToOther", string.Empty, "Other", debugInfo, "StackCount", delta.ToString());
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Merges later items into earlier items of the same template. The callback receives the
		/// new counts before they are assigned. Fully absorbed items are removed from the list, and
		/// index2-- keeps the scan position. Example with max 10: 4 and 3 give 7 and the second is
		/// removed; 8 and 5 give 10 and 3, and the scan moves to the next item1. A sum equal to the
		/// max takes the filling branch, so the emptied item stays in the list. Null or destroyed
		/// entries are skipped.
		/// </summary>
		public static void MergeItems<T>(List<T> items, Action<T, int> onChangeCount)
			where T : Item
		{
			for (int index1 = 0; index1 < items.Count; index1++)
			{
				T item1 = items[index1];
				if (!item1)
					continue;
				if (item1.leftStackableCount <= 0)
					continue;

				for (int index2 = index1 + 1; index2 < items.Count; index2++)
				{
					T item2 = items[index2];
					if (!item2)
						continue;

					if (!item1.IsSame(item2))
						continue;

					if (item1.maxStackCount == 0 || item1.itemCount + item2.itemCount < item1.maxStackCount)
					{
						if (onChangeCount != null)
						{
							onChangeCount.Invoke(item1, item1.itemCount + item2.itemCount);
							onChangeCount.Invoke(item2, 0);
						}
						item1.itemCount += item2.itemCount;
						item2.itemCount = 0;

						items.RemoveAt(index2--);
						continue;
					}
					else
					{
						int leftStack = item1.leftStackableCount;
						if (onChangeCount != null)
						{
							onChangeCount.Invoke(item1, item1.maxStackCount);
							onChangeCount.Invoke(item2, item2.itemCount - leftStack);
						}
						item1.itemCount = item1.maxStackCount;
						item2.itemCount -= leftStack;
						break; // 다음 아이템은 들어갈수가 없음. stack이 꽉찼음.
					}
				}
			}
		}
	}
}
