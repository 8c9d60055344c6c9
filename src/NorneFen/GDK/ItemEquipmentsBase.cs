/*
 * Keeps one equipped Item per value of an enum slot type, on top of an enum-keyed object
 * container, and acts as network sub-data of the owning Character. Slot lookups by int index or
 * name go through enumInfo to the enum value and then to the enum overloads; those wrappers catch
 * lookup exceptions, log them and return null or false instead of throwing. EquipItem and
 * _UnEquipItem change the stored object and the item's transform parent, then OnEquipped and
 * OnUnequipped set the container index, actor parent and factor links and fire the per-slot and
 * global change delegates. itemList turns the slots into GUID entries for saving, and on receive
 * rebuilds the equipment from server items, sending items that cannot be placed to the owner's
 * inventory.
 */
namespace NorneFen.GDK
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using NorneFen.Network;
    using IndexType = System.Int32;

    /// <summary>
    /// Registers the container under a network branch. ExecuteInEditMode makes Awake and Update run
    /// in the editor as well, where they only look up the owner and then return early.
    /// </summary>
    [NetworkDataContainerBranch("ItemEquipments")]
    [UnityEngine.ExecuteInEditMode()]
    public abstract class ItemEquipmentsEnum<TEnum> : ObjectContainerEnum_M<Item, TEnum>, IItemEquipments
        where TEnum : struct, IComparable, IConvertible, IFormattable
    {
        /// <summary>
        /// Backing field for owner. If it is unset, Awake and the edit-mode Update fill it from the
        /// nearest Character among the parents.
        /// </summary>
        public Character                            ownerCharacter;
        /// <summary>
        /// Target that each equipped item's factor container affects while the item is equipped. If
        /// either side is null, no factors are linked or unlinked.
        /// </summary>
        public ValueContainerBase_M                 itemFactorContainer;

        [UnityEngine.SerializeField]
        NetworkDataStatus                           mNetworkDataStatus = new NetworkDataStatus();
        [UnityEngine.SerializeField]
        bool                                        _backupWithSystemLog = true;
        /// <summary>
        /// Global change event, invoked with (slot name, old item, new item). Equipping passes null
        /// as the old item and unequipping passes null as the new one.
        /// </summary>
        EventDelegates3<string, Item, Item>         mOnChangeEquipments = new EventDelegates3<string, Item, Item>();
        /// <summary>
        /// Per-slot change events, created lazily by RegisterDelegate. A slot that nobody has
        /// subscribed to has no entry, so the lookups in OnEquipped and OnUnequipped simply skip
        /// it.
        /// </summary>
        Dictionary<TEnum, EventDelegates3<string, Item, Item>>   mOnChangeSlotEquipments = new Dictionary<TEnum, EventDelegates3<string, Item, Item>>();

        /// <summary>
        /// Returned by equipName and subDataName. Both setters ignore assignments, so only the
        /// serialized or initial value is ever seen.
        /// </summary>
        public string                               _equipName = string.Empty;

        public ITemplateInstanceBase templateInstance
        {
            get
            {
                // The template instance is the owner Character itself, so userId and the save
                // helpers depend on an owner being set.
                return owner;
            }
        }

        public LoginUser loginUser
        {
            get
            {
                return (owner ? owner.loginUser : null);
            }
        }

        //
        // ITemplateInstanceSubData & INetworkDataContainer
        //

        public NetworkDataStatus networkDataStatus
        {
            get
            {
                return mNetworkDataStatus;
            }
        }

        public bool isLoadingLinkedNetworkData
        {
            get
            {
                // Walks every slot by index and returns true as soon as one equipped item is still
                // loading network data. With all slots empty the result is false.
                int count = enumInfo.valueArray.Length;
                for (int index = 0; index < count; ++index)
                {
                    Item item = GetItem(index);
                    if (item && item.IsLoadingNetworkData())
                        return true;
                }

                return false;
            }
        }

        public bool isDestroyedNetworkDataContainer
        {
            get
            {
                return this.IsDestroyedSubData();
            }
        }

        public bool ignoreNetworkSave
        {
            get
            {
                // Equipment is never excluded from network saves.
                return false;
            }
        }

        public string subDataName
        {
            get
            {
                return equipName;
            }
            set
            {
            }
        }

        public Guid serverUserId { get; set; }
        public Guid userId
        {
            get
            {
                // Reads from the owner and gives Guid.Empty without one. The setter writes
                // serverUserId instead, so the getter is always derived from the template instance
                // and never echoes an assigned value.
                return templateInstance == null ? Guid.Empty : templateInstance.userId;
            }
            set
            {
                this.serverUserId = value;
            }
        }

        public bool backupWithSystemLog
        {
            get
            {
                return _backupWithSystemLog;
            }
        }

        public virtual string debugInfo
        {
            get
            {
                return this.DebugInfo();
            }
        }

        public virtual void OnPreSend(RequestPacket request)
        {
        }

        public virtual void OnPostSend(RequestPacket request)
        {
        }

        public virtual void OnPreReceive(ResponsePacket response)
        {
        }

        public virtual void OnPostReceive(ResponsePacket response)
        {
        }

        public virtual void OnRequestDeleteNetworkData(RequestPacket request)
        {
        }

        public virtual void OnReceiveDeleteNetworkData(ResponsePacket response)
        {
        }

        public virtual void OnSavedNetworkData(ResponsePacket response)
        {
        }

        /// <summary>
        /// Both network operations are forwarded to the shared sub-data extension helpers, passing
        /// this container as the sub-data.
        /// </summary>
        public bool SaveNetworkData(bool force = false)
        {
            return TemplateInstanceSubDataExtension.SaveNetworkData(this, force);
        }

        public bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses)
        {
            return TemplateInstanceSubDataExtension.LoadNetworkData(this, onResponses);
        }

        /// <summary>
        /// Serialized as the container field of the network data. The getter and setter convert
        /// between the slots and an array indexed by slot index.
        /// </summary>
        [NetworkData(0x15, false, false, false, "Container")]
        public GuidList[] itemList
        {
            get
            {
                // Adds one entry per enum value in index order, with a default GuidList for an
                // empty slot, so the array length always equals slotCount. For example, with three
                // slots and an item only in slot 1 the result is [empty, {instanceId}, empty].
                List<GuidList> itemList = new List<GuidList>();
                int count = enumInfo.valueArray.Length;
                for (int index = 0; index < count; ++index)
                {
                    Item item = GetItem(index);
                    if (item)
                        itemList.Add(new GuidList(item.instanceId));
                    else
                        itemList.Add(new GuidList());
                }
                return itemList.ToArray();
            }
            set
            {
                var itemManager = ItemManager.instance;
                // The array position is used as the slot index. On each entry guid1 is read as the
                // instance id and guid2 as the template id.
                for (int idx = 0; idx < value.Length; ++idx)
                {
                    var instanceId = value[idx].guid1;
                    var templateId = value[idx].guid2;
                    Item oldItem = null;
                    Item newItem = null;

                    // An empty instance id means the slot should be empty, so any current item is
                    // unequipped and then checked like a replaced item below.
                    if (instanceId == Guid.Empty)
                    {
                        if (HasSlot(idx))
                            oldItem = UnequipItem(idx);
                    }
                    else
                    {
                        // Without a template id the item cannot be fetched, so the entry is logged
                        // and skipped and the slot keeps its current item.
                        if (templateId == Guid.Empty)
                        {
                            LogMon.LogError("ItemEquipmentsEnum.set_itemList() error : instance (" + instanceId + ") TID is empty in slotIndex (" + equipName + ")," + idx + ") in equipments (" + debugInfo + ") !!!");
                            continue;
                        }

                        // May return an instance whose data is still being requested. The
                        // serverUserId assignment below covers that case.
                        newItem = GetItemFromServer(templateId, instanceId);
                        if (!newItem)
                        {
                            LogMon.LogError("ItemEquipmentsEnum.set_itemList() error : ItemManager.GetInstance() failed instanceId (" + instanceId + ") + template (" + templateId + ") in equipments (" + equipName + "," + debugInfo + ") !!!");
                            continue;
                        }

                        if (newItem.IsLoadingNetworkData())
                            newItem.serverUserId = userId;

                        // If the slot does not exist or equipping is refused, the fetched item is
                        // forced into the owner's inventory rather than left without a container.
                        if (!HasSlot(idx) || !EquipItem(idx, newItem, out oldItem))
                        {
                            LogMon.LogError("ItemEquipmentsEnum.set_itemList() error : EquipItem() failed Item (" + newItem.debugInfo + "), SlotIndex (" + idx + ") in equipments (" + equipName + "," + debugInfo + ") !!!");
                            if (owner.itemInventory)
                                owner.itemInventory.AddItemForce(newItem, true, null, "Equipments.FromServer.Inventory", true);

                            continue;
                        }
                    }

                    // A displaced item that still reports an owner is forced into the owner's
                    // inventory. Replaced items whose owner is null are left as they are.
                    if (oldItem && oldItem.owner != null && owner.itemInventory)
                    {
                        LogMon.LogError("ItemEquipmentsEnum.set_itemList() error : OldItem has owner, Item (" + (newItem ? newItem.debugInfo : string.Empty) + "), OldItem (" + oldItem.debugInfo + "), SlotIndex (" + idx + ") in equipments (" + equipName + "," + debugInfo + ") !!!");
                        owner.itemInventory.AddItemForce(oldItem, true, null, "Equipments.FromServer.OldItem", true);
                    }
                }
            }
        }

        /// <summary>
        /// Unequips every slot and removes each returned item from ItemManager. The method does
        /// nothing when no ItemManager instance exists.
        /// </summary>
        public virtual void ClearSubData()
        {
            ItemManager itemManager = ItemManager.instance;
            if (!itemManager)
                return;

            for (int idx = 0; idx < enumValues.Length; ++idx)
            {
                Item item = UnequipItem((TEnum)enumValues.GetValue(idx));
                if (item)
                    itemManager.RemoveInstance(item, true);
            }
        }

        /// <summary>
        /// Adds one log value per occupied slot under "key.SlotName". For example, key "Equip" with
        /// an item in slot "Head" gives "Equip.Head" mapped to the item's debugInfo.
        /// </summary>
        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            string [] slots = allSlots;
            if (slots == null)
                return;

            for (int idx = 0; idx < slots.Length; ++idx)
            {
                Item item = GetItem(slots[idx]);
                if (item)
                    systemLog.AddLogValue(key + "." + slots[idx], item.debugInfo);
            }
        }

        /// <summary>
        /// Slot names in enumInfo order, which is also the order used for slot indexes.
        /// </summary>
        public string [] allSlots
        {
            get
            {
                return enumInfo.nameArray;
            }
        }

        public int slotCount
        {
            get
            {
                return enumInfo.valueArray.Length;
            }
        }

        public EventDelegates3<string, Item, Item> onChangeEquipments
        {
            get
            {
                return mOnChangeEquipments;
            }
        }

        public virtual string equipName
        {
            get
            {
                return _equipName;
            }
            set
            {
            }
        }
        public Character owner
        {
            get
            {
                return ownerCharacter;
            }
            set
            {
                ownerCharacter = value;
            }
        }

        /// <summary>
        /// Items in this container are addressed by itemContainerIndex. OnEquipped sets that index
        /// to the slot's enum value cast to int, and RemoveItem looks it up again.
        /// </summary>
        public bool useItemContainerIndex
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Resolves the name to an index through enumNameIndexes and then to the enum value. An
        /// unknown name throws inside the try, so it is logged and nothing is registered.
        /// </summary>
        public void RegisterDelegate(string slotName, Action<string, Item, Item> onChangeEquipment)
        {
            try
            {
                TEnum key = (TEnum)enumValues.GetValue(enumNameIndexes [slotName]);
                RegisterDelegate(key, onChangeEquipment);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.RegisterDelegate() error : slotName (" + slotName + "), equipments (" + debugInfo + ") !!!");
            }
        }

        public void UnregisterDelegate(string slotName, Action<string, Item, Item> onChangeEquipment)
        {
            try
            {
                TEnum key = (TEnum)enumValues.GetValue(enumNameIndexes [slotName]);
                UnregisterDelegate(key, onChangeEquipment);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.UnregisterDelegate() error : slotName (" + slotName + "), equipments (" + debugInfo + ") !!!");
            }
        }

        /// <summary>
        /// Slot-specific rule that subclasses supply. EquipItem consults it before any state
        /// changes.
        /// </summary>
        public abstract bool IsEquippable(TEnum equipSlot, Item itemInstance);


        /// <summary>
        /// Maps the index to the enum slot through indexToValue. An unknown index throws inside the
        /// try, which is logged and treated as not equippable.
        /// </summary>
        public virtual bool IsEquippable(int slotIndex, Item itemInstance)
        {
            try
            {
                TEnum equipSlot = enumInfo.indexToValue [slotIndex];
                return IsEquippable(equipSlot, itemInstance);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.IsEquippable() error : item (" + itemInstance.debugInfo + "), slot (" + slotIndex + "), equipments (" + debugInfo + ") !!!");
                return false;
            }
        }

        public virtual bool IsEquippable(string slotName, Item itemInstance)
        {
            try
            {
                TEnum equipSlot = enumInfo.nameToValue [slotName];
                return IsEquippable(equipSlot, itemInstance);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.IsEquippable() error : item (" + itemInstance.debugInfo + "), slot (" + slotName + "), equipments (" + debugInfo + ") !!!");
                return false;
            }
        }

        /// <summary>
        /// Int and string overloads only translate the slot. On a lookup failure unequippedItem is
        /// set to null and false is returned, so callers must not rely on an exception.
        /// </summary>
        public bool EquipItem(int slotIndex, Item itemInstance, out Item unequippedItem)
        {
            try
            {
                TEnum equipSlot = enumInfo.indexToValue [slotIndex];
                return EquipItem(equipSlot, itemInstance, out unequippedItem);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.EquipItem() error : item (" + itemInstance.debugInfo + "), slot (" + slotIndex + "), equipments (" + debugInfo + ") !!!");
                unequippedItem = null;
                return false;
            }
        }

        public bool EquipItem(string slotName, Item itemInstance, out Item unequippedItem)
        {
            try
            {
                TEnum equipSlot = enumInfo.nameToValue [slotName];
                return EquipItem(equipSlot, itemInstance, out unequippedItem);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.EquipItem() error : item (" + itemInstance.debugInfo + "), slotName (" + slotName + "), equipments (" + debugInfo + ") !!!");
                unequippedItem = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the removed item, or null when the slot is unknown or empty.
        /// </summary>
        public Item UnequipItem(int slotIndex)
        {
            try
            {
                TEnum equipSlot = enumInfo.indexToValue [slotIndex];
                return UnequipItem(equipSlot);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.UnequipItem() error : slotIndex (" + slotIndex + "), equipments (" + debugInfo + ") !!!");
                return null;
            }
        }

        public Item UnequipItem(string slotName)
        {
            try
            {
                TEnum equipSlot = enumInfo.nameToValue [slotName];
                return UnequipItem(equipSlot);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.UnequipItem() error : slotName (" + slotName + "), equipments (" + debugInfo + ") !!!");
                return null;
            }
        }

        /// <summary>
        /// Unlike the other int overloads, HasSlot uses TryGetValue, so an unknown index returns
        /// false without logging. The itemList setter relies on this before unequipping or
        /// equipping.
        /// </summary>
        public bool HasSlot(int slotIndex)
        {
            TEnum equipSlot;
            if (!enumInfo.indexToValue.TryGetValue(slotIndex, out equipSlot))
                return false;

            return HasObject(equipSlot);
        }

        public bool HasSlot(string slotName)
        {
            TEnum equipSlot;
            if (!enumInfo.nameToValue.TryGetValue(slotName, out equipSlot))
                return false;

            return HasObject(equipSlot);
        }

        public Item GetItem(int slotIndex)
        {
            try
            {
                TEnum equipSlot = enumInfo.indexToValue [slotIndex];
                return GetItem(equipSlot);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.GetItem() error : slotIndex (" + slotIndex + "), equipments (" + debugInfo + ") !!!");
                return null;
            }
        }

        /// <summary>
        /// Lets the generic item-container interface place items here. It goes through the normal
        /// equip rules and returns the displaced item.
        /// </summary>
        public bool SetItem(Item itemInstance, int slotIndex, out Item oldItem)
        {
            return EquipItem(slotIndex, itemInstance, out oldItem);
        }

        /// <summary>
        /// Removes an item only if its itemContainerIndex maps to a slot and that slot holds this
        /// exact instance. Any mismatch is logged and returns false without changing anything.
        /// </summary>
        public bool RemoveItem(Item itemInstance)
        {
            if (!itemInstance)
            {
                LogMon.LogError("ItemEquipmentBase.RemoveItem() error : itemInstance is null in equipments (" + debugInfo + ") !!!", this);
                return false;
            }

            if (!enumInfo.indexToValue.ContainsKey(itemInstance.itemContainerIndex))
            {
                LogMon.LogError("ItemEquipmentBase.RemoveItem() error : item (" + itemInstance.debugInfo + ") - itemInstance.itemContainerIndex (" + itemInstance.itemContainerIndex + ") is not valid in equipments (" + debugInfo + ") !!!", itemInstance);
                return false;
            }

            Item found = GetItem(itemInstance.itemContainerIndex);
            if (found != itemInstance)
            {
                LogMon.LogError("ItemEquipmentBase.RemoveItem() error : item (" + itemInstance.debugInfo + ") = itemInstance.GetItem returns invalid Item (" + itemInstance.itemContainerIndex + ") is not valid in equipments (" + debugInfo + ") !!!", itemInstance);
                return false;
            }

            UnequipItem(itemInstance.itemContainerIndex);
            return true;
        }

        public bool AddItem(Item itemInstance)
        {
            // 装비 슬롯에 명식적으로 아이템을 추가할 수 없다.
            // 그러나 IItemContainer 인터페이스를 준수하기 위해 스
            // 텁 함수를 제공.
            return false;
        }

        public Item GetItem(string slotName)
        {
            try
            {
                TEnum equipSlot = enumInfo.nameToValue [slotName];
                return GetItem(equipSlot);
            }
            catch (Exception err)
            {
                LogMon.LogError(err.ToString());
                LogMon.LogError("ItemEquipmentsEnum.GetItem() error : slotName (" + slotName + "), equipments (" + debugInfo + ") !!!");
                return null;
            }
        }

        public virtual void LoadedItem(Item item)
        {
        }

        /// <summary>
        /// The owner lookup runs even in the editor, while base initialization and registering as
        /// the owner's sub-data happen only in play mode.
        /// </summary>
        protected override void Awake()
        {
            if (!owner)
                owner = GetComponentInParent<Character>();

            if (!UnityEngine.Application.isPlaying)
                return;

            base.Awake();

            if (owner)
                owner.AddSubData(this);
        }

        protected virtual void Start()
        {
            if (!UnityEngine.Application.isPlaying)
                return;
        }

        /// <summary>
        /// In the editor the owner is looked up again on each update while it is missing, and the
        /// base update runs only in play mode.
        /// </summary>
        protected override void Update()
        {
            if (!UnityEngine.Application.isPlaying)
            {
                if(!owner)
                    owner = GetComponentInParent<Character>();

                return;
            }

            base.Update();
        }

        protected virtual void LateUpdate()
        {
            if (!UnityEngine.Application.isPlaying)
                return;
        }

        /// <summary>
        /// Fetches or requests the instance from ItemManager. If the item belongs to a different
        /// owner, the conflict is logged but the item is still returned and equipped.
        /// </summary>
        protected virtual Item GetItemFromServer(Guid templateId, Guid instanceId)
        {
            Item item = ItemManager.instance.GetOrRequestNetworkInstance(templateId, instanceId) as Item;
            if (item && item.owner != null && item.owner != owner)
                LogMon.LogError("ItemEquipmentsBase.GetItemFromServer() error : Item (" + item.debugInfo + "). OldOwner(" + item.owner.debugInfo + "), NewOwner(" + owner.debugInfo + ")");

            return item;
        }

        /// <summary>
        /// After subscribing, the callback is called at once with (slot, null, current item) if the
        /// slot is already filled, so late subscribers see the current state. The slot name passed
        /// is the enum value's ToString().
        /// </summary>
        public void RegisterDelegate(TEnum equipSlot, Action<string, Item, Item> onChangeEquipment)
        {
            EventDelegates3<string, Item, Item> eventDelegate;
            if (!mOnChangeSlotEquipments.TryGetValue(equipSlot, out eventDelegate))
            {
                eventDelegate = new EventDelegates3<string, Item, Item>();
                mOnChangeSlotEquipments.Add(equipSlot, eventDelegate);
            }

            eventDelegate.Add(onChangeEquipment);

            Item item = GetObject(equipSlot);
            if (item)
                onChangeEquipment(equipSlot.ToString(), null, item);
        }

        /// <summary>
        /// Does nothing for a slot that never had a subscriber. Removal itself is left to
        /// EventDelegates3.
        /// </summary>
        public void UnregisterDelegate(TEnum equipSlot, Action<string, Item, Item> onChangeEquipment)
        {
            EventDelegates3<string, Item, Item> eventDelegate;
            if (!mOnChangeSlotEquipments.TryGetValue(equipSlot, out eventDelegate))
                return;

            eventDelegate.Remove(onChangeEquipment);
        }


        /// <summary>
        /// Runs after the item is stored in the slot. If SetItemContainer fails, the item is taken
        /// back out through _UnEquipItem with callDelegates false, so no unequip events fire for an
        /// equip that never completed.
        /// </summary>
        protected virtual void OnEquipped(TEnum equipSlot, Item itemInstance)
        {
            string equipSlotName = equipSlot.ToString();

            // The cast unboxes the enum to an int, which only succeeds when TEnum's underlying
            // type is int. Otherwise the exception escapes to the caller.
            if (!itemInstance.SetItemContainer(this, (IndexType)(object)equipSlot))
            {
                LogMon.LogError("ItemEquipmentBase.OnEquipped() error : item (" + itemInstance.debugInfo + ") - Item.SetItemContainer() failed in equipments (" + debugInfo + ") !!!", itemInstance);
                _UnEquipItem(itemInstance, false);
                return;
            }

            // The item is placed under this object with an identity local pose, so its world
            // placement follows the equipment object.
            itemInstance.rootTransform.SetParent(transform);
            itemInstance.rootTransform.localPosition = UnityEngine.Vector3.zero;
            itemInstance.rootTransform.localRotation = UnityEngine.Quaternion.identity;
            itemInstance.rootTransform.localScale = UnityEngine.Vector3.one;
            if (itemInstance.actor && owner)
                itemInstance.actor.parent = owner.actor;

            if (itemInstance.itemFactorContainer && itemFactorContainer)
            {
                itemInstance.itemFactorContainer.AffectsTo(itemFactorContainer);
            }

            // The slot-specific subscribers are invoked before the global event, followed by the
            // item's own notification.
            EventDelegates3<string, Item, Item> eventDelegate;
            if (mOnChangeSlotEquipments.TryGetValue(equipSlot, out eventDelegate))
                eventDelegate.Invoke(equipSlotName, null, itemInstance);

            onChangeEquipments.Invoke(equipSlotName, null, itemInstance);
            itemInstance.ChagnedEquipments(this);

            // The container is marked dirty for saving only when ItemManager uses item containers
            // as sub-data.
            if (ItemManager.instance.useItemContainerAsSubData)
                this.MakeDirty();
        }

        /// <summary>
        /// The container reference is reset only if it still points here, and the actor is detached
        /// only if its parent is still the owner's actor. This way an item already moved elsewhere
        /// is not disturbed. The transform is handled by the callers.
        /// </summary>
        protected virtual void OnUnequipped(TEnum equipSlot, Item itemInstance)
        {
            string equipSlotName = equipSlot.ToString();

            if (itemInstance.itemContainer == this)
                itemInstance.ResetItemContainer();

            if (itemInstance.actor && owner && itemInstance.actor.parent == owner.actor)
                itemInstance.actor.parent = null;

            if (itemInstance.itemFactorContainer && itemFactorContainer)
            {
                itemInstance.itemFactorContainer.UnAffectsTo(itemFactorContainer);
            }

            EventDelegates3<string, Item, Item> eventDelegate;
            if (mOnChangeSlotEquipments.TryGetValue(equipSlot, out eventDelegate))
                eventDelegate.Invoke(equipSlotName, itemInstance, null);

            onChangeEquipments.Invoke(equipSlotName, itemInstance, null);
            itemInstance.ChagnedEquipments(this);

            if (ItemManager.instance.useItemContainerAsSubData)
                this.MakeDirty();
        }

        /// <summary>
        /// Returns false without changes if the slot does not exist or the item is not equippable.
        /// Equipping the item that is already in the slot returns true with no events. Otherwise
        /// the previous item is removed first and returned in unequippedItem, and the caller
        /// becomes responsible for it.
        /// </summary>
        public bool EquipItem(TEnum equipSlot, Item itemInstance, out Item unequippedItem)
        {
            unequippedItem = null;
            if (!HasObject(equipSlot))
                return false;

            if (!IsEquippable(equipSlot, itemInstance))
                return false;

            unequippedItem = GetObject(equipSlot);
            if (itemInstance == unequippedItem)
            {
                unequippedItem = null;
                return true;
            }

            if (unequippedItem)
            {
                // When there is no owner, the replacement is logged on the old item instead,
                // because the owner log below cannot be written.
                if (!owner && unequippedItem && unequippedItem.useSystemLog)
                    unequippedItem.AddSystemLog(NetworkSystemLogLevel.Information, "EquipItem.Old", string.Empty, "New", itemInstance ? itemInstance.debugInfo : string.Empty);

                SetObject(equipSlot, null);

                // The transform is detached only if it is still parented here, so an item already
                // moved under another object keeps that parent.
                if (unequippedItem.rootTransform.parent == transform)
                    unequippedItem.rootTransform.SetParent(null);

                OnUnequipped(equipSlot, unequippedItem);
            }

            SetObject(equipSlot, itemInstance);
            // When the owner logs, one entry records both the unequipped and the new item.
            // Otherwise the new item logs the change itself.
            if (owner && owner.useSystemLog)
                owner.AddSystemLog(NetworkSystemLogLevel.Information, "EquipItem", string.Empty).AddLogValues(unequippedItem, "Item.UnEquipped").AddLogValues(itemInstance, "Item");
            else if (itemInstance.useSystemLog)
                itemInstance.AddSystemLog(NetworkSystemLogLevel.Information, "EquipItem.New", string.Empty, "Old", unequippedItem ? unequippedItem.debugInfo : string.Empty);

            OnEquipped(equipSlot, itemInstance);

            return true;
        }

        /// <summary>
        /// Returns the item that was in the slot, or null for a missing or empty slot. The callback
        /// and logging work is done by the Item overload.
        /// </summary>
        public Item UnequipItem(TEnum equipSlot)
        {
            if (!HasObject(equipSlot))
                return null;

            Item itemInstance = GetObject(equipSlot);
            if (itemInstance)
                UnequipItem(itemInstance);

            return itemInstance;
        }

        public bool UnequipItem(Item itemInstance)
        {
            return _UnEquipItem(itemInstance, true);
        }

        /// <summary>
        /// Scans every slot and clears each one holding this instance, so an item found in two
        /// slots is removed from both. It returns true if any slot was cleared, and the system log
        /// entry is written even when none was.
        /// </summary>
        protected bool _UnEquipItem(Item itemInstance, bool callDelegates)
        {
            if (!itemInstance)
                return false;

            bool isResult = false;

            for (int index = 0; index < enumValues.Length; ++index)
            {
                TEnum equipSlot = (TEnum)enumValues.GetValue(index);

                if (!HasObject(equipSlot))
                    continue;

                if (GetObject(equipSlot) != itemInstance)
                    continue;

                SetObject(equipSlot, null);

                if (itemInstance.rootTransform.parent == transform)
                    itemInstance.rootTransform.SetParent(null);

                isResult = true;

                if (callDelegates)
                    OnUnequipped(equipSlot, itemInstance);
            }

            if (owner && owner.useSystemLog)
                owner.AddSystemLog(NetworkSystemLogLevel.Information, "UnEquipItem", string.Empty, "Result", isResult.ToString()).AddLogValues(itemInstance, "Item");
            else if (itemInstance.useSystemLog)
                itemInstance.AddSystemLog(NetworkSystemLogLevel.Information, "UnEquipItem", string.Empty, "Result", isResult.ToString());

            return isResult;
        }

        /// <summary>
        /// The removed items are discarded here. ClearSubData is the path that also removes them
        /// from ItemManager.
        /// </summary>
        public void UnequipAllItems()
        {
            for (int index = 0; index < enumValues.Length; ++index)
            {
                TEnum equipSlot = (TEnum)enumValues.GetValue(index);

                UnequipItem(equipSlot);
            }
        }

        public Item GetItem(TEnum equipSlot)
        {
            if (!HasObject(equipSlot))
                return null;

            return GetObject(equipSlot);
        }

        /// <summary>
        /// Returns true only if every listed slot holds an item. With no arguments it returns true.
        /// </summary>
        public bool IsEquipped(params TEnum [] equipSlots)
        {
            for (int index = 0; index < equipSlots.Length; ++index)
            {
                if (!GetItem(equipSlots [index]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the actor of each equipped item synchronously, skipping empty slots and items
        /// without an actor.
        /// </summary>
        public virtual void LoadItems()
        {
            var count = enumInfo.valueArray.Length;
            for (int index = 0; index < count; ++index)
            {
                Item item = GetItem(index);
                if (!item || !item.actor)
                    continue;

                item.actor.Load(true);
            }
        }

        /// <summary>
        /// Each yield waits for one item's LoadAsync before starting the next, so actors load one
        /// after another in slot order.
        /// </summary>
        public virtual IEnumerator LoadItemsAsync()
        {
            var count = enumInfo.valueArray.Length;
            for (int index = 0; index < count; ++index)
            {
                Item item = GetItem(index);
                if (!item || !item.actor)
                    continue;

                yield return item.actor.LoadAsync(true);
            }
        }

        /// <summary>
        /// Unloads the actor of each equipped item, skipping empty slots and items without an
        /// actor.
        /// </summary>
        public virtual void UnloadItems()
        {
            var count = enumInfo.valueArray.Length;
            for (int index = 0; index < count; ++index)
            {
                Item item = GetItem(index);
                if (!item || !item.actor)
                    continue;

                item.actor.Unload();
            }
        }
    }

    /// <summary>
    /// Enum-keyed container of Transforms that adds no members to ObjectContainerEnum_M.
    /// </summary>
    public abstract class ItemEquipSlotsEnum<TEnum> : ObjectContainerEnum_M<UnityEngine.Transform, TEnum>
        where TEnum : struct, IComparable, IConvertible, IFormattable
    {
    }
}
