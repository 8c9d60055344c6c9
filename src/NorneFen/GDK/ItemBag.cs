/*
 * Keeps a character's items in a list of slots sized by a capacity, and turns that list into GUID
 * pairs for the network and back. Adding, inserting, removing and counting items go through an
 * ordered list of filters first. When no filter takes a call, the bag's own slot logic handles it.
 * Every placement or removal funnels into the protected SetItem. SetItem keeps each item's
 * back-reference (bag and slot index) in step with the slot, moves its transform, raises
 * onChangeItem and refreshes shortcut counts. With autoSort on, most mutations end by re-sorting
 * so occupied slots are packed at the front. Stack-aware helpers raise or lower counts per
 * template. RewardItems checks capacity before creating and adding reward instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Network;
using NorneFen.GDK;
using NorneFen.UI;

namespace NorneFen.GDK
{
    ///<summary>
    /// 아이템 백 View
    ///</summary>
    [ExecuteInEditMode]
    [NetworkDataContainerBranch("ItemBag")]
    public class ItemBag : DataContainer, IItemContainer, ITemplateInstanceSubData
    {
        /// <summary>
        /// Keys for the serialized members; the value is cast to byte in the NetworkDataAttribute
        /// on itemList.
        /// </summary>
        public enum NetworkData
        {
            ItemList = 21
        }
        
        /// <summary>
        /// Returned as subDataName, so it identifies this bag among the owner's sub data.
        /// </summary>
        public string bagName = string.Empty;

        [SerializeField]
        private bool _backupWithSystemLog = false;
        /// <summary>
        /// Exposed unchanged through the networkDataStatus property.
        /// </summary>
        [SerializeField]
        private NetworkDataStatus mNetworkDataStatus = new NetworkDataStatus();
        
        /// <summary>
        /// Localization key of the popup that RewardItems shows when the bag has too few empty
        /// slots.
        /// </summary>
        [Localization]
        public string messageErrorItemBagSlot = "Popup/Message/Inventory/ErrorNoSlot";
        
        /// <summary>
        /// When unset, it is looked up in the parents in Awake and, in edit mode, on every Update.
        /// It supplies templateInstance, loginUser, userId and the system log target.
        /// </summary>
        public Character owner = null;
        /// <summary>
        /// Consulted in list order; in AddItem, SetItem, GetItemCount and the count-change helpers,
        /// the first filter that reports it handled the call decides the result and the rest are
        /// skipped.
        /// </summary>
        [ComponentSelector(typeof(ItemBagFilter))]
        public List<ItemBagFilter> filterList = new List<ItemBagFilter>();
        
        /// <summary>
        /// When true, add, remove and list loads re-sort the slots with _CompareItems, so item
        /// positions are decided by sort order rather than by the index a caller asked for.
        /// </summary>
        public bool autoSort = true;
        /// <summary>
        /// Only flips the sortOrder comparison; the itemCount and slot index tie-breaks keep their
        /// direction.
        /// </summary>
        public bool sortDescend = false; //정렬할 때 내림차순 정렬 여부
        /// <summary>
        /// Items added to the bag are parented here; Awake sets it to this transform in play mode
        /// when empty.
        /// </summary>
        public Transform itemParent = null;
        
        /// <summary>
        /// Capacity returned by maxSlotCount; the slots property pads the list with nulls up to
        /// this count.
        /// </summary>
        [UnityEngine.SerializeField]
        private int _slotCount = 50;
        
        /// <summary>
        /// Backing store for slots; the list index is the item's itemContainerIndex. Read it
        /// through slots so it is padded first. Forced SetItem calls can grow it past maxSlotCount.
        /// </summary>
        private List<Item> mSlots = new List<Item>();
        [Template(typeof(Item))]
        public string testItemId; //for EditorButton
        [EditorButton("AddTestItem")]
        public bool addTestItem = false;
        
        #region Interface Implementation
        
        /// <summary>
        /// The owning Character acts as the template instance this bag is sub data of.
        /// </summary>
        public ITemplateInstanceBase templateInstance
        {
            get { return owner; }
        }

        /// <summary>
        /// Null when the bag has no owner.
        /// </summary>
        public LoginUser loginUser
        {
            get { return owner ? owner.loginUser : null; }
        }

        public NetworkDataStatus networkDataStatus
        {
            get { return mNetworkDataStatus; }
        }

        // 연결된 아이템의 네트워크 데이터를 로딩 중인지 확인
        public virtual bool isLoadingLinkedNetworkData
        {
            get
            {
                // True as soon as any occupied slot is still loading its own network data; empty
                // slots are skipped.
                for (int i = 0; i < slots.Count; i++)
                {
                    if (slots[i] && slots[i].IsLoadingNetworkData())
                        return true;
                }
                return false;
            }
        }
        
        // 네트워크 데이터가 Delete 되었음
        public bool isDestroyedNetworkDataContainer
        {
            get { return this.IsDestroyedSubData(); }
        }

        // SubData는 템플릿 인스턴스에 의해 저장함
        public bool ignoreNetworkSave
        {
            get { return false; }
        }
        
        /// <summary>
        /// Sub Data의 이름 : ItemBag.bagName
        /// </summary>
        public string subDataName
        {
            // Name is taken from bagName only.
            get { return bagName; }
            // Assignments are ignored.
            set { ; }
        }

        public Guid serverUserId { get; set; }
        /// <summary>
        /// The getter reads the owner's userId, or Guid.Empty without an owner. The setter only
        /// stores into serverUserId, so assigning userId does not change what it returns.
        /// </summary>
        public Guid userId
        {
            get { return templateInstance == null ? Guid.Empty : templateInstance.userId; }
            set { serverUserId = value; }
        }
        
        // 시스템 로그 백업 여부
        public bool backupWithSystemLog
        {
            get { return _backupWithSystemLog; }
        }
        
        public virtual string debugInfo
        {
            get { return this.DebugInfo(); }
        }

        /// <summary>
        /// 요청할 Request 패킷을 전송하기 직전에 NetworkSystem.SendRequestCommand()에서 호출 하여 줌
        /// </summary>
        public virtual void OnPreSend(RequestPacket request)
        {
        }
        /// <summary>
        /// 요청할 Request 패킷을 전송하고난 직후에 NetworkSystem.SendRequestCommand()에서 호출 하여 줌
        /// </summary>
        public virtual void OnPostSend(RequestPacket request)
        {
        }

        /// <summary>
        /// SyncTemplateIdsRequest 통하여 받은 읽기 전용 유저 데이터가 존재하는 경우에 호출에서 호출 함
        /// </summary>
        public virtual void OnPreReceive(ResponsePacket response)
        {
        }
        /// <summary>
        /// SyncTemplateIdsRequest 통하여 받은 읽기 전용 유저 데이터 처리가 끝나면 호출에서 호출 함
        /// </summary>
        public virtual void OnPostReceive(ResponsePacket response)
        {
        }
        
        /// <summary>
        /// NetworkCommand.DeleteData 사용 통하여 DB에서 삭제할 요청할 경우, 요청 패킷을 전송하기 바로 직전에 호출
        /// </summary>
        public virtual void OnRequestDeleteNetworkData(RequestPacket request)
        {
        }
        /// <summary>
        /// NetworkCommand.DeleteData 사용 통하여 DB에서 삭제할 요청의 응답을 받는 직후 호출
        /// </summary>
        public virtual void OnReceiveDeleteNetworkData(ResponsePacket response)
        {
        }
        /// <summary>
        /// NetworkCommand.SaveUserData를 이용해서 서버에 데이터를 Commit을 호출
        /// </summary>
        public virtual void OnSavedNetworkData(ResponsePacket response)
        {
        }

        public bool SaveNetworkData(bool force = false)
        {
            // Delegates to the shared sub-data extension; force is passed through unchanged.
            return TemplateInstanceSubDataExtension.SaveNetworkData(this, force);
        }
        
        public bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses)
        {
            return TemplateInstanceSubDataExtension.LoadNetworkData(this, onResponses);
        }
        
        /// <summary>
        /// Serialized under key ItemList (21); the network form is one GuidList per slot.
        /// </summary>
        [NetworkDataAttribute((byte)NetworkData.ItemList, false, false, false, "Container")]
        public GuidList[] itemList
        {
            // Produces exactly one entry per slot, empties included. An empty slot becomes
            // default(GuidList), so indexes in the array match slot indexes.
            get
            {
                GuidList[] itemIds = new GuidList[this.slots.Count];
                for (int i = 0; i < this.slots.Count; i++)
                {
                    if (this.slots[i])
                        itemIds[i] = new GuidList(slots[i].instanceId);
                    else
                        itemIds[i] = default(GuidList);
                }
                return itemIds;
            }
            // Each entry carries the instance id in guid1 and the template id in guid2. Entries
            // are applied index by index with forced SetItem, which bypasses filters and displaces
            // whatever was in that slot.
            set
            {
                Item instanceOld = null;
                for (int i = 0; i < value.Length; i++)
                {
                    Guid instanceId = value[i].guid1;
                    Guid templateId = value[i].guid2;
                    Item instance = null;
                    // An empty instance id leaves slot i as it is; its current occupant is only
                    // recorded for the owner check below.
                    if (instanceId == Guid.Empty)
                    {
                        instance = null;
                        instanceOld = this.GetItem(i);
                    }
                    else
                    {
						if (templateId == Guid.Empty)
                        {
                            LogMon.LogError("ItemBag.set_itemList() error : instance (" + instanceId + ") TID is empty in index (" + i + ") in itemBag (" + this.debugInfo + ") !!!");
                            // Entries without a template id are skipped, leaving that slot
                            // unchanged.
                            continue;
                        }

                        // Resolves or requests the instance through ItemManager; a null result
                        // skips the entry.
                        instance = GetItemFromServer(templateId, instanceId);
                        if (instance == null)
                        {
                            LogMon.LogError("ItemBag.set_itemList() error : ItemManager.GetOrCreateInstance() failed instanceOd (" + instanceId + ") templateId (" + templateId + ") in itemBag (" + this.debugInfo + ") !!!");
                            continue;
                        }

                        // While the item is still loading, it is stamped with this bag's user id.
                        if (instance.IsLoadingNetworkData())
                            instance.serverUserId = this.userId;
                        if (!SetItem(instance, i, true, out instanceOld))
                        {
                            LogMon.LogError("ItemBag.set_itemList() error : ItemBag.SetItem () failed - instanceId (" + instanceId + ") index (" + i + ") in itemBag (" + this.debugInfo + ") !!!");
                        }
                    }

                    // An item found at or displaced from this index that has no owner is put back
                    // into the bag with overSlot true. This lets it land past capacity instead of
                    // being dropped.
                    if (instanceOld && instanceOld.owner == null)
                    {
                        LogMon.LogError("ItemBag.set_itemList() error : ItemBag.SetItem () failed - instanceId (" + instanceId + ") index (" + i + ") in itemBag (" + this.debugInfo + ") !!!");
                        this.AddItemForce(instanceOld, true, null, "ItemBag.ItemList", true);
                    }
                }

                // Sorting happens once after every entry is applied, so final positions can differ
                // from the received order.
                if (autoSort)
                    SortItems(_CompareItems);
            }
        }
        
        public virtual void ClearSubData()
        {
            // Without an ItemManager instance nothing is cleared.
            ItemManager itemManager = ItemManager.instance;
            if (itemManager == null)
                return;

            // Empty slots are skipped, so items after a gap are still detached and removed from
            // ItemManager.
            for (int i = 0; i < slots.Count; i++)
            {
                Item item = slots[i];
                if (item == null)
                    continue;

                // The slot is emptied directly instead of through SetItem. OnRemovedItem is not
                // called, so no onChangeItem event or occupiedSlots update is raised here.
                slots[i] = null;
                item.ResetItemContainer(false);
                
                itemManager.RemoveInstance(item);
            }
        }
        
        #endregion
        
        #region Members
        /// <summary>
        /// 시스템 로그 추가
        /// </summary>
        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            // Keys are prefixed with the caller's key, for example "Bag" gives "Bag.SlotCount" and
            // "Bag.OccupiedSlot". SlotCount is the list length, which can exceed maxSlotCount.
            systemLog.AddLogValue(key + ".SlotCount", this.slotCount.ToString());
            systemLog.AddLogValue(key + ".OccupiedSlot", this.occupiedSlots.ToString());
        }
        
        public bool useItemContainerIndex
        {
            get { return true; }
        }
        
        /// <summary>
        /// Out-of-range indexes return null instead of throwing; indexes past maxSlotCount are
        /// valid when the list has grown.
        /// </summary>
        public Item GetItem(int index)
        {
            if (index < 0 || index >= slots.Count)
                return null;
            return slots[index];
        }

        /// <summary>
        /// First tries a normal placement, which asks the filters and refuses an occupied slot. If
        /// that fails, it logs a warning and retries forced, which bypasses filters and displaces
        /// the occupant. The forced retry runs only after the normal one fails.
        /// </summary>
        public bool SetItem(Item item, int index, out Item oldItem)
        {
            if (!SetItem(item, index, false, out oldItem))
            {
                LogMon.LogWarning("ItemBag.SetItem() warning : item (" + item.debugInfo + "), index (" + index + "), force (false), itemBag (" + this.debugInfo + ") !!!");
                if (!SetItem(item, index, true, out oldItem))
                {
                    LogMon.LogError("ItemBag.SetItem() error : item (" + item.debugInfo + "), index (" + index + "), force (true), itemBag (" + this.debugInfo + ") !!!");
                    return false;
                }
            }

            if(autoSort)
                SortItems(_CompareItems);
            
            return true;
        }

        /// <summary>
        /// Empty hook that subclasses may override.
        /// </summary>
        public virtual void LoadedItem(Item item)
        {
            ;
        }
        #endregion
        
        #region Manager

        public virtual int maxSlotCount
        {
            get { return _slotCount; }
        }

        /// <summary>
        /// Length of the slot list; equal to maxSlotCount unless forced placements appended extra
        /// slots.
        /// </summary>
        public int slotCount
        {
            get { return slots.Count; }
        }
        
        public List<Item> slots
        {
            get
            {
                // Every read pads the list with nulls up to capacity, so callers can index up to
                // maxSlotCount - 1. The list is never shrunk here; for example, with _slotCount 50
                // and an empty list, the first read yields 50 nulls.
                while (mSlots.Count < this.maxSlotCount)
                    mSlots.Add(null);
                return mSlots;
            }
        }

        /// <summary>
        /// Recounted on each read by scanning all slots; OnAddedItem and OnRemovedItem push the new
        /// value through UpdateData.
        /// </summary>
        [DataObservable]
        public int occupiedSlots
        {
            get
            {
                int occupiedSlots = 0;
                for (int i = 0; i < this.slotCount; i++)
                {
                    if ( slots[i])
                        occupiedSlots++;
                }
                return occupiedSlots;
            }
        }

        public int emptySlots
        {
            // Goes negative when items sit beyond capacity, for example 51 occupied with
            // maxSlotCount 50 gives -1.
            get { return this.maxSlotCount - this.occupiedSlots; }
        }
        #endregion

        #region Monobehaviour functions
        protected virtual void Awake()
        {
            // Runs in edit mode too, since the class is ExecuteInEditMode.
            if (!owner)
                owner = GetComponentInParent<Character>();
            
            if (!Application.isPlaying)
                return;
            
            if (!itemParent)
                itemParent = transform;

            // Registers the bag as sub data of its owner; this happens only in play mode.
            if (owner)
                owner.AddSubData(this);
        }

        protected virtual void Start()
        {
            if (!Application.isPlaying)
                return;
        }

        protected virtual void InstantiateFromCache()
        {

        }

        protected virtual void OnReturnToCache()
        {

        }

        protected virtual void Update()
        {
            if (!Application.isPlaying)
            {
                // In edit mode the owner lookup is retried every frame, so parenting changes in
                // the editor are picked up.
                if (!owner)
                    owner = GetComponentInParent<Character>();
                
                return;
            }

        }

        protected virtual void LateUpdate()
        {
            if (!Application.isPlaying)
                return;
        }
        
        #endregion

        #region Core
        
        /// <summary>
        /// 서버에서 TID, IID을 사용하도록 Item 클래스를 상속하고 그 클래스를 반환하도록 하여 줌
        /// </summary>
        protected virtual Item GetItemFromServer(Guid templateId, Guid instanceId)
        {
            // An item that already belongs to another owner is logged but still returned to the
            // caller.
            Item item = ItemManager.instance.GetOrRequestNetworkInstance(templateId, instanceId) as Item;
            if (item && item.owner != null && item.owner != this.owner)
            {
                LogMon.LogError("ItemBag.GetItemFromServer() error : Item ("+item.debugInfo+"). OldOwner("+item.owner.debugInfo+"), NewOwner("+this.owner.debugInfo+")");
            }
            return item;
        }
        
        /// <summary>
        /// Null slots sort after all items, so a sort packs items into the leading slots. For
        /// example, [null, A] becomes [A, null]. Two nulls compare equal.
        /// </summary>
        private int _CompareItems(Item i1, Item i2)
        {
            if (i1 && i2)
                return CompareItems(i1, i2);
            else if (i1)
                return -1;
            else if (i2)
                return 1;
            return 0;
        }

        /// <summary>
        /// Orders by sortOrder, then larger itemCount first, then current slot index. For example,
        /// equal sortOrder with counts 5 and 3 puts the 5 first. The index tie-break keeps equal
        /// items in their current order even though List.Sort is unstable.
        /// </summary>
        protected virtual int CompareItems(Item i1, Item i2)
        {
            if (i1.sortOrder != i2.sortOrder)
                return sortDescend ? i2.sortOrder - i1.sortOrder : i1.sortOrder - i2.sortOrder;
            
            if (i1.itemCount != i2.itemCount)
                return i2.itemCount - i1.itemCount;
            return i1.itemContainerIndex - i2.itemContainerIndex;
        }

        /// <summary>
        /// Same as CompareItems except the smaller itemCount comes first. FindItems uses this
        /// order, so AddItemForce offers an incoming item to smaller stacks before larger ones
        /// (counts 3 and 10 give 3 first).
        /// </summary>
        protected virtual int CompareItems_Find(Item i1, Item i2)
        {
            if (i1.sortOrder != i2.sortOrder)
                return sortDescend ? i2.sortOrder - i1.sortOrder : i1.sortOrder - i2.sortOrder;
            
            if (i1.itemCount != i2.itemCount)
                return i1.itemCount - i2.itemCount;
            return i1.itemContainerIndex - i2.itemContainerIndex;
        }

        /// <summary>
        /// Checks that each occupied slot's item points back to this bag and to the same index.
        /// Every mismatch is logged rather than stopping at the first one.
        /// </summary>
        public virtual bool ValidationCheck()
        {
            bool isValid = true;
            for (int i = 0; i < slots.Count; i++)
            {
                if (!mSlots[i])
                    continue;

                if (mSlots[i].itemBag != this || mSlots[i].itemContainerIndex != i)
                {
                    isValid = false;
                    LogMon.LogError("ItemBag.ValidationCheck() error : item in bag is not valid, item (" + mSlots[i].debugInfo + "), itemBag (" + this.debugInfo + ") !!!", mSlots[i]);
                }
            }
            return isValid;
        }
        
        public bool CanAddItem(Item itemInstance)
        {
            // Defaults to stacking and to requiring that the whole count fits.
            return CanAddItem(itemInstance, true, true);
        }
        
        public bool CanAddItem(Item itemInstance, bool stack, bool addFullCount)
        {
            bool newSlot;
            return CanAddItem(itemInstance, stack, addFullCount, out newSlot);
        }

        /// <summary>
        /// Starts with the item's full count as leftCount. Each filter may veto, or may absorb part
        /// of the count through the ref argument; reaching zero accepts. newSlot comes back true
        /// when the answer ends up depending on a free slot.
        /// </summary>
        public bool CanAddItem(Item itemInstance, bool stack, bool addFullCount, out bool newSlot)
        {
            int leftCount = itemInstance.itemCount;
            newSlot = false;
            for (int i = 0; i < filterList.Count; i++)
            {
                if (!filterList[i].CanAddItem(this, itemInstance, stack, addFullCount, ref leftCount))
                    return false;
                if (leftCount == 0)
                    return true;
            }
            
            // Stacking is skipped for zero counts and for items whose maxStackCount is 1; a count
            // of 0 means unlimited.
            if (stack && itemInstance.itemCount > 0 && itemInstance.maxStackCount != 1)
            {
                // Pooled list; it is cleared and returned to the pool on every exit from this
                // block.
                var itemsInBag = ObjectPoolManager.New<List<Item>>(int.MaxValue);
                itemsInBag.Clear();
                FindItems<Item>(itemInstance.templateId, itemsInBag);

                for (int i = 0; i < itemsInBag.Count; i++)
                {
                    Item itemInBag = itemsInBag[i];
                    
                    // Only bag items that IsSame accepts as stack partners are counted.
                    if (!itemInstance.IsSame(itemInBag))
                        continue;

                    int leftStackableCount = itemInBag.leftStackableCount;
                    if (leftStackableCount == 0)
                        continue;
                    
                    // When a partial add is acceptable, any matching stack with room is enough.
                    if (!addFullCount)
                    {
                        itemsInBag.Clear();
                        ObjectPoolManager.Return(itemsInBag);
                        return true;
                    }

                    // The check is made against leftCount, so the item is accepted as soon as the
                    // stacks seen so far could take all of it. Otherwise leftCount shrinks, and the
                    // result falls back to needing a free slot.
                    if (leftCount > leftStackableCount)
                        leftCount -= leftStackableCount;
                    else
                    {
                        itemsInBag.Clear();
                        ObjectPoolManager.Return(itemsInBag);
                        return true;
                    }
                }

                itemsInBag.Clear();
                ObjectPoolManager.Return(itemsInBag);
            }

            // Set even when the stacking check was skipped. Accepts only if at least one slot is
            // empty.
            newSlot = true;
            return (emptySlots > 0);
        }
        
        public bool AddItem(Item itemInstance)
        {
            return AddItem(itemInstance, true);
        }
        
        /// <summary>
        /// A filter that handles the add decides the result through its out value. Otherwise the
        /// item goes through AddItemForce with overSlot false.
        /// </summary>
        public bool AddItem(Item itemInstance, bool stack = true, Action<Item, int, int> onStacked = null, string logMessage = "")
        {
            for (int i = 0; i < this.filterList.Count; i++)
            {
                bool result;
                if (filterList[i].AddItem(this, itemInstance, stack, out result, onStacked, logMessage))
                    return result;
            }
            return AddItemForce(itemInstance, stack, onStacked, logMessage);
        }
        
        /// <summary>
        /// Stacks the incoming count into matching bag items first, then puts any remainder in the
        /// first empty slot. Returns true if either happened, so a partly stacked item with no free
        /// slot returns true while its leftover count stays outside the bag. With overSlot, an item
        /// that found no slot is appended past capacity.
        /// </summary>
        public virtual bool AddItemForce(Item itemInstance, bool stack = true, Action<Item, int, int> onStacked = null, string logMessage = "", bool overSlot = false)
        {
            // Adding an item to the bag that already holds it is refused.
            if (itemInstance.itemBag == this)
            {
                LogMon.LogError("ItemBag.AddItem () error : Item (" + itemInstance.debugInfo + ") is already added to this ItemBag (" + this.debugInfo + ") !!!");
                return false;
            }

            if (!itemInstance.isSetup && !itemInstance.IsLoadingNetworkData())
            {
                LogMon.LogWarning("ItemBag.AddItem () warning : Item (" + itemInstance.debugInfo + ") is not loadingNetworkData or setup (" + this.debugInfo + ") !!!");
            }

            bool added = false;

            if (stack && itemInstance.itemCount > 0 && itemInstance.maxStackCount != 1)
            {
                var itemsInBag = ObjectPoolManager.New<List<Item>>(int.MaxValue);
                itemsInBag.Clear();
                FindItems<Item>(itemInstance.templateId, itemsInBag);

                for (int i = 0; i < itemsInBag.Count; i++)
                {
                    Item itemInBag = itemsInBag[i];
                    // The count before stacking is captured so onStacked receives the before and
                    // after counts of the receiving stack.
                    int itemCountInBag = itemInBag.itemCount;
                    if (!itemInBag.StackCount(itemInstance, logMessage))
                        continue;
                    
                    if (onStacked != null)
                        onStacked(itemInBag, itemCountInBag, itemInBag.itemCount);
                    added = true;

                    // Fully absorbed: the incoming instance is not placed in a slot and keeps a
                    // count of zero.
                    if (itemInstance.itemCount == 0)
                    {
                        itemsInBag.Clear();
                        ObjectPoolManager.Return(itemsInBag);
                        return true;
                    }
                }

                itemsInBag.Clear();
                ObjectPoolManager.Return(itemsInBag);
            }

            bool added2 = false;
            for (int i = 0; i < slots.Count; i++)
            {
                if (!slots[i])
                {
                    Item oldItem;
                    // Forced placement skips the filters; since the slot is empty, oldItem comes
                    // back null.
                    this.SetItem(itemInstance, i, true, out oldItem);
                    added2 = true;
                    if (!string.IsNullOrEmpty(logMessage))
                    {
						// Logs to the owner when it uses system logging, otherwise to the item
						// itself.
						if (this.owner != null && this.owner.useSystemLog)
							this.owner.AddSystemLog(NetworkSystemLogLevel.Information, logMessage + ".Add", string.Empty).AddLogValues(itemInstance, "Item").AddLogValues(oldItem, "OldItem");
                        else if (itemInstance.useSystemLog)
                            itemInstance.AddSystemLog(NetworkSystemLogLevel.Information, logMessage + ".Add", string.Empty, "ItemBag", this.debugInfo).AddLogValues(oldItem, "OldItem");
                    }
                    break;
                }
            }
            
            if (added2 && autoSort)
                SortItems(_CompareItems);

            if (!added2 && overSlot)
            {
                Item oldOverItem;
                // Index slots.Count is past capacity, so the forced SetItem grows the list by one
                // slot.
                this.SetItem(itemInstance, this.slots.Count, true, out oldOverItem);
            }

            return added || added2;
        }
        
        public bool InsertItem(Item itemInstance, int index)
        {
            // Requires at least one empty slot anywhere in the bag.
            if (emptySlots <= 0)
                return false;

            if (autoSort)
            {
                // With autoSort the requested index is meaningless, so the item is added without
                // stacking and the sort places it.
                return AddItem(itemInstance, false);
            }
            else
            {
                if (index < 0 || index >= slots.Count)
                    return false;

                //빈 슬롯 위치 검색
                int lastIndex = -1;
                // Looks for the first empty slot at or after index. If none exists the insert
                // fails, even if slots before index are empty.
                for (int i = index; i < slots.Count; i++)
                {
                    if (slots[i] == null)
                    {
                        lastIndex = i;
                        break;
                    }

                    if (i == slots.Count - 1)
                        return false;
                }

                //빈 슬롯 위치를 밀음
                for (int i = lastIndex; i > index; i--)
                {
                    //이전 인덱스에 연결된 아이템을 현재 인덱스에 옮김
                    slots[i] = slots[i - 1];
                    slots[i - 1] = null;
                    slots[i].SetItemContainer(this, i);
                }
                
                Item oldItem;
                // Uses the public SetItem, which tries filters first and then a forced placement.
                if (!SetItem(itemInstance, index, out oldItem))
                {
                    LogMon.LogError("ItemBag.InsertItem() error : itemInstance (" + itemInstance.debugInfo + ") index (" + index + "), itemBag (" + this.debugInfo + ") !!!");

                    // On failure the shift is undone, moving items back one slot left up to the
                    // original gap.
                    for (int i = index; i < lastIndex; i++)
                    {
                        //이전 인덱스에 연결된 아이템을 현재 인덱스에 옮김
                        slots[i] = slots[i + 1];
                        slots[i + 1] = null;
                        slots[i].SetItemContainer(this, i);
                    }

                    return false;
                }
                
                if (autoSort)
                    SortItems(_CompareItems);

                return true;
            }
        }

        public bool RemoveItem(Item itemInstance)
        {
            if (!itemInstance)
                return false;

            // Items whose back-reference names another bag are refused.
            if (itemInstance.itemBag != this)
            {
                LogMon.LogError("ItemBag.RemoveItem() error : item ('" + itemInstance.debugInfo + "') is not in itemBag (" + this.debugInfo + ") !!!");
                return false;
            }

            Item oldItem = this.GetItem(itemInstance.itemContainerIndex);
            // A mismatch between the slot and the item's recorded index is logged, but removal
            // still clears the slot at the recorded index.
            if (oldItem != itemInstance)
            {
                LogMon.LogError("ItemBag.RemoveItem() error : itemBag(" + this.debugInfo + "), index (" + itemInstance.itemContainerIndex + "), addedItem ('" + (oldItem ? oldItem.debugInfo : "NULL") + "') is not same as removing item (" + (itemInstance ? itemInstance.debugInfo : "NULL") + ") !!!", itemInstance);
            }


            // Forced so filters cannot block the removal; the removed item ends up in oldItem.
            SetItem(null, itemInstance.itemContainerIndex, true, out oldItem);

            if (autoSort)
                SortItems(_CompareItems);
            return true;
        }

        /// <summary>
        /// Central placement routine that all other placements use. Without force, the first filter
        /// that handles the call returns its result. With force, filters are skipped, the list may
        /// grow past capacity and an occupant is displaced.
        /// </summary>
        protected bool SetItem(Item item, int index, bool force, out Item oldItem)
        {
            if (!force)
            {
                for (int i = 0; i < this.filterList.Count; i++)
                {
                    bool result;
                    if (filterList[i].SetItem(this, item, index, out oldItem, out result))
                        return result;
                }
            }
            
            // Early exits below report no displaced item.
            oldItem = null;
            // With autoSort on, an item already in this bag is left where it is, since the sort
            // decides its position.
            if (item && item.itemBag == this && autoSort)
                return true;

            if (index < 0)
                return false;
            
            // Past capacity, a normal call fails while a forced call pads the list with nulls up
            // to the index.
            if (index >= this.maxSlotCount)
            {
                if (!force)
                    return false;
                while (index >= slots.Count)
                    slots.Add(null);
            }

            oldItem = slots[index];
            // Placing the current occupant again is a no-op that reports success.
            if (oldItem == item)
                return true;
            
            if (oldItem && !force)
                return false;

            if (oldItem)
            {
                // A slot occupant that points to another bag breaks the slot/back-reference rule,
                // so this throws instead of silently overwriting.
                if (oldItem.itemBag != this)
                    throw new Exception("ItemBag.SetItem() exception : oldItem ('" + oldItem.debugInfo + "') is in other itemBag (" + (oldItem.itemBag ? oldItem.itemBag.debugInfo : "null") + ") !!!");

                slots[index] = null;
                // The old item is detached before the new one is written, so OnRemovedItem sees it
                // without a container.
                oldItem.ResetItemContainer(true);
                OnRemovedItem(index, oldItem);
            }
            
            if (item && item.actor)
                item.actor.scene = null;
            
            slots[index] = item;
            if (item)
            {
                // Taking an item from another bag clears its slot there; this slot was already
                // written, so the item is not lost in between.
                if (item.itemBag && item.itemBag != this)
                    item.itemBag.RemoveItem(item);
                
                // If the item refuses the container, the slot is emptied again and no add event is
                // raised.
                if (!item.SetItemContainer(this, index))
                {
                    slots[index] = null;
                    return false;
                }
                OnAddedItem(item);
            }
            
            return true;
        }

        public void SortItems(Comparison<Item> comparison)
        {
            // Sorts a copy and writes it back, rewriting each item's itemContainerIndex directly
            // instead of going through SetItemContainer. The event uses index -1 and a null item
            // to signal a whole-bag change.
            List<Item> list = new List<Item>(this.slots);
            list.Sort(comparison);
            for (int i = 0; i < slots.Count; i++)
            {
                slots[i] = list[i];
                if(slots[i])
                    slots[i].itemContainerIndex = i;
            }

            onChangeItem.Invoke(this, -1, null);
        }

        //allow over itemstack max value
        public bool CanIncreaseItemCount(Guid templateId, int itemCount, Func<Item, bool> isValidItem = null)
        {
            if (itemCount == 0)
                return true;

            if (CanChangeItemCountFromFilter( templateId, itemCount))
                return true;

            if (itemCount < 0)
                return CanDecreaseItemCount(templateId, -itemCount, isValidItem);
            
            var template = ItemManager.instance.GetTemplate(templateId);
            if (!template)
                return false;
            if (template.maxStackCount == 0)
                return true;

            //스택가능한 슬롯 갯수 + 만들어 질 수 있는 스택갯수
            int canStackCount = emptySlots * template.maxStackCount;

            //현재 아이템백에 있는 아이템을 검사
            var itemsInBag = ObjectPoolManager.New<List<Item>>(int.MaxValue);
            itemsInBag.Clear();
            // isValidItem limits which existing stacks count toward the free space.
            FindItems<Item>(templateId, itemsInBag, isValidItem);

            for (int i = 0; i < itemsInBag.Count; i++)
            {
                Item itemInBag = itemsInBag[i];

                //아이템당 최대 스택 가능 갯수
                canStackCount += itemInBag.leftStackableCount;
            }
            
            itemsInBag.Clear();
            ObjectPoolManager.Return(itemsInBag);

            //스택 불가능한 갯수를 초과하는지 체크
            if (itemCount > canStackCount)
                return false;
            
            return true;
        }
        
        /// <summary>
        /// 아이템 갯수
        /// </summary>
        /// <param name="templateId">템플릿 아이디</param>
        /// <param name="itemCount">아이템 갯수</param>
        /// <param name="newItem">아이템 백안에 아이템을 증가하고 남은 아이템 갯수가 있다면 생성하여 반환한다.</param>
        /// <returns>생성된 아이템을 반환 뿐만 아니라 false도 반환 할 수 있다.</returns>
        public bool IncreaseItemCount(Guid templateId, int itemCount, out Item newItem, Action<Item, int, int> onStacked = null, string logMessage = "", Func<Item, bool> isValidItem = null)
        {
            // Capacity is checked first. The count is then wrapped in a new instance with a new
            // instance id and added with stacking, so it may merge into existing stacks. newItem
            // is returned even when it was fully absorbed and holds zero.
            newItem = null;
            
            if (itemCount == 0)
                return true;
            
            // A filter that handles the change takes the whole amount and nothing is added here.
            if (this.ChangeItemCountFromFilter(templateId, itemCount))
                return true;
            
            if (itemCount < 0)
            {
                return DecreaseItemCount(templateId, -itemCount, onStacked, logMessage, isValidItem);
            }

            if (!this.CanIncreaseItemCount(templateId, itemCount, isValidItem))
                return false;
            
            newItem = ItemManager.instance.CreateInstance(templateId, Guid.NewGuid());
            newItem.itemCount = itemCount;
            newItem.SetupItem(true);

            return AddItem(newItem, true, onStacked, logMessage);
        }

        /// <summary>
        /// 아이템 소모 가능 여부
        /// </summary>
        /// <param name="templateId"></param>
        /// <param name="itemCount"></param>
        /// <returns></returns>
        public bool CanDecreaseItemCount(Guid templateId, int itemCount, Func<Item, bool> isValidItem = null)
        {
            if (itemCount == 0)
                return true;
            
            if (CanChangeItemCountFromFilter( templateId, -itemCount))
                return true;
            
            if (itemCount < 0)
            {
                return CanIncreaseItemCount(templateId, -itemCount, isValidItem);
            }
            
            int totalItemCount = 0;
            {
                var itemsInBag = ObjectPoolManager.New<List<Item>>(int.MaxValue);
                itemsInBag.Clear();
                FindItems<Item>(templateId, itemsInBag, isValidItem);

                for (int i = 0; i < itemsInBag.Count; i++)
                {
                    Item itemInBag = itemsInBag[i];
                    totalItemCount += itemInBag.itemCount;
                }
                itemsInBag.Clear();
                ObjectPoolManager.Return(itemsInBag);
            }

            //갯수를 감소 시키기에 갯수가 모자름
            if (totalItemCount < itemCount)
                return false;
            return true;
        }

        /// <summary>
        /// Takes from the smallest matching stacks first and removes each stack that reaches zero
        /// from ItemManager. There is no availability check: if the bag holds fewer than requested,
        /// every matching stack is emptied and true is still returned. CanDecreaseItemCount reports
        /// that case beforehand.
        /// </summary>
        public bool DecreaseItemCount(Guid templateId, int itemCount, Action<Item, int, int> onChanged = null, string logMessage = "", Func<Item, bool> isValidItem = null)
        {
            if (itemCount == 0)
                return true;
            
            if (ChangeItemCountFromFilter( templateId, -itemCount))
                return true;
            
            if (itemCount < 0)
            {
                Item newItem;
                return IncreaseItemCount(templateId, -itemCount, out newItem, onChanged, logMessage, isValidItem);
            }
            
            var itemsInBag = ObjectPoolManager.New<List<Item>>(int.MaxValue);
            itemsInBag.Clear();
            FindItems<Item>(templateId, itemsInBag, isValidItem);
            // Re-sorted by count alone, so sortOrder does not affect which stacks are consumed.
            // For example, stacks 3 and 10 with a request of 5 empty the 3 and leave 8 in the
            // other.
            itemsInBag.Sort(CompareItemCountAsc);
            
            for (int i = 0; i < itemsInBag.Count; i++)
            {
                Item itemInBag = itemsInBag[i];

                if (itemCount <= itemInBag.itemCount)
                {
                    int addedCount = itemCount;
                    // onChanged receives the stack with its count before and after the change, and
                    // runs before the count is written.
                    if (onChanged != null)
                        onChanged(itemInBag, itemInBag.itemCount, itemInBag.itemCount - itemCount);
                    itemInBag.itemCount -= itemCount;
                    itemCount = 0;
                    
                    if (owner && owner.useSystemLog && !string.IsNullOrEmpty(logMessage))
                        owner.AddSystemLog(NetworkSystemLogLevel.Information, logMessage, string.Empty, "Item.Decreased", addedCount.ToString()).AddLogValues(itemInBag, "Item");
                }
                else
                {
                    int removedCount = itemInBag.itemCount;
                    itemCount -= itemInBag.itemCount;
                    if (onChanged != null)
                        onChanged(itemInBag, itemInBag.itemCount, 0);

                    itemInBag.itemCount = 0;
                    
                    if (owner && owner.useSystemLog && !string.IsNullOrEmpty(logMessage))
                        owner.AddSystemLog(NetworkSystemLogLevel.Information, logMessage, string.Empty, "Item.Decreased", removedCount.ToString()).AddLogValues(itemInBag, "Item");
                }

                if(itemInBag.itemCount == 0)
                    ItemManager.instance.RemoveInstance(itemInBag);

                if (itemCount == 0)
                    break;
            }
            
            itemsInBag.Clear();
            ObjectPoolManager.Return(itemsInBag);
            
            return true;
        }

        /// <summary>
        /// Ascending by itemCount; used only to order stacks for consumption.
        /// </summary>
        private int CompareItemCountAsc(Item item1, Item item2)
        {
            return item1.itemCount - item2.itemCount;
        }

        /// <summary>
        /// Parents the item's root under itemParent with an identity local transform, then
        /// refreshes shortcut counts for its template. It raises onChangeItem with the item's slot
        /// and pushes the new occupiedSlots value. The bag is marked dirty only when ItemManager
        /// treats containers as sub data.
        /// </summary>
        protected virtual void OnAddedItem(Item itemInstance)
        {
            if (owner && owner.actor && owner.actor.debug)
                LogMon.Log("ItemBag.OnAddedItem() : Item (" + itemInstance.templateName + ")");

            itemInstance.rootTransform.SetParent(itemParent);
            itemInstance.rootTransform.localPosition = Vector3.zero;
            itemInstance.rootTransform.localRotation = Quaternion.identity;
            itemInstance.rootTransform.localScale = Vector3.one;
            RefreshShortcutCount(itemInstance.templateId);
            onChangeItem.Invoke(this, itemInstance.itemContainerIndex, itemInstance);
            this.UpdateData("occupiedSlots", occupiedSlots);

            if(ItemManager.instance.useItemContainerAsSubData)
                this.MakeDirty();
        }

        protected virtual void OnRemovedItem(int index, Item itemInstance)
        {
            // The item is moved back under ItemManager only when it now has no container. An item
            // moved straight into another container keeps its new parent.
            if(ItemManager.instance && itemInstance.itemContainer == null)
            {
                itemInstance.rootTransform.SetParent(ItemManager.instance.transform);
                itemInstance.rootTransform.localPosition = Vector3.zero;
                itemInstance.rootTransform.localRotation = Quaternion.identity;
                itemInstance.rootTransform.localScale = Vector3.one;
            }
            RefreshShortcutCount(itemInstance.templateId);
            // Reports the slot the item left, since its own index has been reset.
            onChangeItem.Invoke(this, index, itemInstance);
            this.UpdateData("occupiedSlots", occupiedSlots);
            
            if(ItemManager.instance.useItemContainerAsSubData)
                this.MakeDirty();
        }
        
        public EventDelegates1<ItemBag> onChangeSlotCount = new EventDelegates1<ItemBag>();
        /// <summary>
        /// Raised by SetItem paths with the slot index and item on add or remove, and with -1 and
        /// null after each sort.
        /// </summary>
        public EventDelegates3<ItemBag, int, Item> onChangeItem = new EventDelegates3<ItemBag, int, Item>();
        public EventDelegates3<ItemBag, Item, int> onChangeItemCount = new EventDelegates3<ItemBag, Item, int>();

        /// <summary>
        /// Appends to the caller's list without clearing it, then sorts the whole list with
        /// CompareItems_Find. Guid.Empty matches every template, and T restricts results to that
        /// item subtype.
        /// </summary>
        public void FindItems<T>(Guid templateId, List<T> itemInstances, Func<Item, bool> isValidItem = null) where T : Item
        {
            for (int i = 0; i < slots.Count; i++)
            {
                T itemInstance = slots[i] as T;
                if (!itemInstance)
                    continue;
                if (templateId != Guid.Empty && itemInstance.templateId != templateId)
                    continue;
                if(isValidItem != null && !isValidItem(itemInstance))
                    continue;
                
                itemInstances.Add(itemInstance);
            }

            itemInstances.Sort( CompareItems_Find);
        }
        
        /// <summary>
        /// Same as the template version, with the predicate deciding which items of type T are
        /// appended.
        /// </summary>
        public void FindItems<T>(Predicate<T> predicate, List<T> itemInstances) where T : Item
        {
            for (int i = 0; i < slots.Count; i++)
            {
                Item item = slots[i];
                
                T itemInstance = item as T;
                if (!itemInstance)
                    continue;
                if (!predicate(itemInstance))
                    continue;
                
                itemInstances.Add(itemInstance);
            }

            itemInstances.Sort(CompareItems_Find);
        }

        ///<summary>
        /// GetItemCountFromFilter 재정의 하여서 인벤토리내에 특정 아이템 갯수 검색을 시 뷰(View)에서 처리할수도 모델(Model)에서 처리 할수도 있음.
        /// </summary>
        protected virtual bool GetItemCountFromFilter(Guid templateId, out int itemCount)
        {
            // The first filter reporting a count wins. Otherwise the value is whatever the last
            // filter wrote, and the caller ignores it because the method returns false.
            itemCount = 0;
            for (int i = 0; i < this.filterList.Count; i++)
            {
                if (filterList[i].GetItemCount(this, templateId, out itemCount))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Positive counts ask about an increase and negative counts about a decrease; the first
        /// filter answering true approves the change.
        /// </summary>
        protected virtual bool CanChangeItemCountFromFilter(Guid templateId, int itemCount)
        {
            for (int i = 0; i < this.filterList.Count; i++)
            {
                if (filterList[i].CanChangeItemCount(this, templateId, itemCount))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// The first filter that applies the change ends the search. Callers then skip their own
        /// slot logic entirely.
        /// </summary>
        protected virtual bool ChangeItemCountFromFilter(Guid templateId, int itemCount)
        {
            for (int i = 0; i < this.filterList.Count; i++)
            {
                if (filterList[i].ChangeItemCount(this, templateId, itemCount))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 아이템 갯수 찾기
        /// </summary>
        public int GetItemCount<T>(Guid templateId) where T : Item
        {
            int itemCount;
            if (GetItemCountFromFilter(templateId, out itemCount))
                return itemCount;
            
            itemCount = 0;
            for (int i = 0; i < slots.Count; i++)
            {
                T itemInstance = slots[i] as T;
                if (!itemInstance)
                    continue;
                if (itemInstance.templateId != templateId)
                    continue;

                itemCount += itemInstance.itemCount;
            }
            return itemCount;
        }

        public int GetItemCount(Guid templateId)
        {
            return GetItemCount<Item>(templateId);
        }

        /// <summary>
        /// Sums counts of items of type T that pass the predicate; filters are not consulted here.
        /// </summary>
        public int GetItemCount<T>(Predicate<T> predicate) where T : Item
        {
            int itemCount = 0;
            for (int i = 0; i < slots.Count; i++)
            {
                Item item = slots[i];
                
                T itemInstance = item as T;
                if (!itemInstance)
                    continue;
                if (!predicate(itemInstance))
                    continue;
                
                itemCount += itemInstance.itemCount;
            }
            return itemCount;
        }
        #endregion
        
        #region Item
        /// <summary>
        /// Static, so this scratch list is shared by every bag. RewardItem reuses it to pass a
        /// single reward to RewardItems.
        /// </summary>
        private static ItemRefererList mItemRefererList = new ItemRefererList();
        /// <summary>
        /// Shortcuts per template id; each receives the bag's current count of that template
        /// whenever it changes through add, remove or registration.
        /// </summary>
        private Dictionary<Guid, List<ItemShortcut>> mItemShortcuts = new Dictionary<Guid, List<ItemShortcut>>();
        public int testItemCount = 1; //템플릿 긁어서 테스트용 아이템 획득하기 위한 갯수
        private List<Item> mRewardItemTemplates = new List<Item>();
        /// <summary>
        /// Holds the last batch of created reward instances. RewardItems returns this list itself,
        /// so its contents change on the next call.
        /// </summary>
        private List<Item> mRewardItems = new List<Item>();

        /// <summary>
        /// Registering a shortcut twice has no effect; its count is refreshed immediately.
        /// </summary>
        public void AddShortcut(Guid templateId, ItemShortcut shortcut)
        {
            List<ItemShortcut> shortcuts;
            if (!mItemShortcuts.TryGetValue(templateId, out shortcuts))
            {
                shortcuts = new List<ItemShortcut>();
                mItemShortcuts.Add(templateId, shortcuts);
            }
            
            if(!shortcuts.Contains(shortcut))
                shortcuts.Add(shortcut);
            
            RefreshShortcutCount(templateId);
        }

        /// <summary>
        /// Looked up by the shortcut's own templateGuid; an emptied list stays in the dictionary.
        /// </summary>
        public void RemoveShortcut(ItemShortcut shortcut)
        {
            List<ItemShortcut> shortcuts;
            if (!mItemShortcuts.TryGetValue(shortcut.templateGuid, out shortcuts))
                return;
            
            shortcuts.Remove(shortcut);
        }
        
        public void RefreshShortcutCount(Guid templateId)
        {
            List<ItemShortcut> shortcuts;
            if (!mItemShortcuts.TryGetValue(templateId, out shortcuts))
                return;
         
            // Uses GetItemCount, so a filter can supply the number shown on shortcuts.
            int itemCount = this.GetItemCount<Item>(templateId);
            for (int i = 0; i < shortcuts.Count; i++)
            {
                ItemShortcut shortcut = shortcuts[i];
                if (shortcut != null)
                {
                    shortcut.itemCount = itemCount;
                }
            }

        }

        public Item RewardItem(Guid templateGuid, int itemCount, Action<Item> onReward, string shortMessage, string fullMessage, params string[] logValues)
        {
            // Trims the shared list to exactly one referer, reusing its last element, then fills
            // in the template and count.
            if (mItemRefererList.itemList.Count == 0)
                mItemRefererList.itemList.Add(new ItemReferer());
            while (mItemRefererList.itemList.Count > 1)
                mItemRefererList.itemList.RemoveAt(0);
            mItemRefererList.itemList[0].templateGuid = templateGuid;
            mItemRefererList.itemList[0].itemCount = itemCount;
            if (RewardItems(mItemRefererList, onReward, shortMessage, fullMessage, logValues) == null)
                return null;
            // Returns the first created instance, or null when the reward was refused.
            return mRewardItems.Count > 0 ? mRewardItems[0] : null;
        }
        
        public List<Item> RewardItems(ItemRefererList rewardItems, Action<Item> onReward, string shortMessage, string fullMessage, params string[] logValues)
        {
            #region CheckRewardBag
            bool canAdd = true;
            // Slots are estimated from each referer's count and stack limit, without crediting
            // room in existing stacks. Referers later skipped for inReward are still counted.
            int totalSlotCount = GetItemSlotCount(rewardItems);
            if (emptySlots < totalSlotCount)
            {
                if (ManagerBase<UIManager>.instance && !string.IsNullOrEmpty(messageErrorItemBagSlot))
                    ManagerBase<UIManager>.instance.AddPopupMessage(this.messageErrorItemBagSlot, -1);
                if (AppManager.debugMode)
                    LogMon.Log("ItemBag.RewardItems() : empty slot (" + emptySlots + ") is smaller than itemCount(" + totalSlotCount + ")");
                return null;
            }
            #endregion

            mRewardItemTemplates.Clear();
            mRewardItems.Clear();
            for(int i=0; i<rewardItems.itemList.Count; i++)
            {
                ItemReferer itemRef = rewardItems.itemList[i];
                var itemTemplate = itemRef.item;
                // Referers with no item, or whose item is not allowed in rewards, are skipped
                // without creating an instance.
                if (!itemTemplate || !itemTemplate.itemUse.inReward)
                    continue;
                
                var rewardItem = itemRef.CreateItemInstance();
                if (rewardItem)
                    mRewardItems.Add(rewardItem);
            }

            for (int i=0; i<mRewardItems.Count; i++)
            {
                // Each instance is checked on its own, so the checks do not account for space the
                // others will take.
                if (!CanAddItem(mRewardItems[i]))
                {
                    if (AppManager.debugMode)
                        LogMon.Log("ItemBag.RewardItems() : ItemBag (" + debugInfo + "), Item (" + mRewardItems[i].debugInfo + ") CanAddItem() failed !!!");
                    canAdd = false;
                    break;
                }
            }
            
            if (!canAdd)
            {
                for (int i = 0; i < mRewardItems.Count; i++)
                {
                    // When any instance cannot be added, every created instance has its network
                    // data deleted and nothing is added.
                    mRewardItems[i].DeleteNetworkData(true);
                }
                mRewardItems.Clear();
                return null;
            }

            for (int i = 0; i < mRewardItems.Count; i++)
            {
                // The callback and the log entry run before AddItem, so the item is not yet in the
                // bag and may later merge into an existing stack.
                if (onReward != null)
                    onReward(mRewardItems[i]);
                
				if (this.owner != null && this.owner.useSystemLog)
					this.owner.AddSystemLog(NetworkSystemLogLevel.Information, shortMessage, fullMessage, logValues).AddLogValues(mRewardItems[i], "Item");
                else if(mRewardItems[i].useSystemLog)
                    mRewardItems[i].AddSystemLog(NetworkSystemLogLevel.Information, shortMessage, fullMessage, logValues);


                // A failed add is only logged; the instance stays in the returned list.
                if (!AddItem(mRewardItems[i], true, null, shortMessage))
                {
                    LogMon.LogError("ItemDrop.RewardItems() error : ItemBag.AddItem(" + mRewardItems[i].templateName + ") failed !!!", mRewardItems[i]);
                }
            }

            return mRewardItems;
        }

        public virtual int GetItemSlotCount(ItemRefererList itemList)
        {
            int slotCount = 0;
            for (int i = 0; i < itemList.itemList.Count; i++)
            {
                slotCount += GetItemSlotCount(itemList.itemList[i]);
            }
            return slotCount;
        }
        
        public virtual int GetItemSlotCount(ItemReferer itemRef)
        {
            // Referers that are not valid need no slots.
            if (!itemRef.isValid)
                return 0;
            // Each referer needs count/maxStackCount slots, rounded up. Example: 45 items with a
            // maximum of 20 per stack need 3 slots; with no stack limit (0), one slot.
            return itemRef.item.maxStackCount == 0 ? 1 : Mathf.CeilToInt((float)itemRef.itemCount / itemRef.item.maxStackCount);
        }
        #endregion
    }
}
