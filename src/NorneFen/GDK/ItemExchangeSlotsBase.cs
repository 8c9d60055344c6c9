using System;
using UnityEngine;
using NorneFen;
using NorneFen.Network;

namespace NorneFen.GDK
{
    /// <summary>
    /// The exchange slots of a character (a crafting queue): each slot runs one exchange of
    /// itemExchange on a timer and holds its source items and then its result. It is a sub data
    /// of the owner and the item container of the items it holds.
    /// </summary>
    [NetworkDataContainerBranch("ItemExchangeSlots")]
    public abstract class ItemExchangeSlotsBase : DataContainer, IItemContainer, ITemplateInstanceSubData
    {
        public enum NetworkData
        {
            MaxSlotCount = 21,
            Slots = 22,
        }

        #region Attributes

        public Character owner;

        /// <summary>
        /// Name of the sub data, and of the slot timers.
        /// </summary>
        public string slotsName = string.Empty;

        public ItemExchangeBase itemExchange;

        [SerializeField]
        private int _maxSlotCount = 1;

        [SerializeField]
        private bool _backupWithSystemLog = false;

        [SerializeField]
        private NetworkDataStatus mNetworkDataStatus = new NetworkDataStatus();

        /// <summary>
        /// Raised when one slot changes: an exchange set, started, completed, cancelled.
        /// </summary>
        public EventDelegates1<ItemExchangeSlot> onChangeSlot = new EventDelegates1<ItemExchangeSlot>();

        /// <summary>
        /// Raised when the set of slots changes: its size or all of it at once.
        /// </summary>
        public EventDelegates1<ItemExchangeSlotsBase> onChangeSlots = new EventDelegates1<ItemExchangeSlotsBase>();

        #endregion

        #region Properties

        /// <summary>
        /// Number of slots that can run an exchange at the same time.
        /// </summary>
        [DataObservable, NetworkData((byte)NetworkData.MaxSlotCount)]
        public int maxSlotCount
        {
            get { return _maxSlotCount; }
            set
            {
                if (this.CheckUpdateData("maxSlotCount", ref _maxSlotCount, value))
                {
                    ValidateSlots();
                    onChangeSlots.Invoke(this);
                    this.MakeDirty(0f);
                }
            }
        }

        /// <summary>
        /// Slot timers run only while the slots have an owner.
        /// </summary>
        public virtual bool timerValid
        {
            get { return owner; }
        }

        #endregion

        #region Interface Implementation

        public ITemplateInstanceBase templateInstance
        {
            get { return owner; }
        }

        public LoginUser loginUser
        {
            get { return owner ? owner.loginUser : null; }
        }

        public NetworkDataStatus networkDataStatus
        {
            get { return mNetworkDataStatus; }
        }

        public abstract bool isLoadingLinkedNetworkData { get; }

        public bool isDestroyedNetworkDataContainer
        {
            get { return this.IsDestroyedSubData(); }
        }

        // SubData는 템플릿 인스턴스에 의해 저장함
        public bool ignoreNetworkSave
        {
            get { return false; }
        }

        public string subDataName
        {
            get { return slotsName; }
            // Ignored; the name always comes from slotsName.
            set { }
        }

        public Guid serverUserId { get; set; }

        public Guid userId
        {
            get { return templateInstance == null ? Guid.Empty : templateInstance.userId; }
            set { serverUserId = value; }
        }

        public bool backupWithSystemLog
        {
            get { return _backupWithSystemLog; }
        }

        public virtual string debugInfo
        {
            get { return this.DebugInfo(); }
        }

        public virtual void OnPreSend(RequestPacket request) { }
        public virtual void OnPostSend(RequestPacket request) { }
        public virtual void OnPreReceive(ResponsePacket response) { }
        public virtual void OnPostReceive(ResponsePacket response) { }
        public virtual void OnRequestDeleteNetworkData(RequestPacket request) { }
        public virtual void OnReceiveDeleteNetworkData(ResponsePacket response) { }
        public virtual void OnSavedNetworkData(ResponsePacket response) { }

        public bool SaveNetworkData(bool force = false)
        {
            return TemplateInstanceSubDataExtension.SaveNetworkData(this, force);
        }

        public bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses)
        {
            return TemplateInstanceSubDataExtension.LoadNetworkData(this, onResponses);
        }

        public abstract void ClearSubData();

        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            systemLog.AddLogValue(key + ".SlotsName", slotsName);
            systemLog.AddLogValue(key + ".MaxSlotCount", maxSlotCount.ToString());
        }

        /// <summary>
        /// Every item held sits at index 0; the slot that holds it keeps the reference.
        /// </summary>
        public bool useItemContainerIndex
        {
            get { return false; }
        }

        public abstract Item GetItem(int index);
        public abstract bool SetItem(Item item, int index, out Item oldItem);
        public abstract bool AddItem(Item item);
        public abstract bool RemoveItem(Item item);

        public virtual void LoadedItem(Item item)
        {
        }

        #endregion

        #region Slots

        /// <summary>
        /// The slot at index; with create a missing slot below maxSlotCount is made empty.
        /// </summary>
        public abstract ItemExchangeSlot GetSlot(int index, bool create);

        /// <summary>
        /// Brings the slots in line with maxSlotCount and drops items that no longer belong to
        /// them.
        /// </summary>
        public abstract void ValidateSlots();

        /// <summary>
        /// Called for each source item of a completed exchange, before it is taken out of the slot
        /// and deleted.
        /// </summary>
        public virtual void OnCompleteSource(ItemExchangeSlot slot, Item sourceItem)
        {
        }

        #endregion

        #region MonoBehaviour

        protected virtual void Awake()
        {
            if (!owner)
                owner = GetComponentInParent<Character>();

            if (!Application.isPlaying)
                return;

            if (owner)
                owner.AddSubData(this);

            ValidateSlots();
        }

        #endregion
    }
}
