/*
 * Keeps a grid of shortcut slots for a character, each slot a ShortcutInfo value recording its
 * owner, row, column and the IShortcutItem placed in it. Slots are built in Awake or on restore
 * from cache, filled from defaultShortcuts, and changed through AddItem and SetItem, which notify
 * the item through _AddShortcut and _RemoveShortcut and keep a set of placed items for the
 * no-duplication rule. For network save the grid is flattened into type-and-id strings; on load
 * each string is resolved first against the local candidates and then through
 * ShortcutGlobalManager, which maps a shortcut type to a manager that returns an item by id. Slot
 * changes raise change events and mark the data dirty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	public static class ShortcutGlobalManager
	{
		#region Static Methods

		public static void AddManager(IShortcutManager manager)
		{
			// Dictionary.Add throws ArgumentException if a manager with the same shortcutType is
			// already registered.
			mShortcutManagers.Add(manager.shortcutType, manager);
		}

		public static IShortcutManager GetManager(string shortcutType)
		{
			IShortcutManager manager = null;
			if (!mShortcutManagers.TryGetValue(shortcutType, out manager))
				return null;

			return manager;
		}

		public static void RemoveManager(IShortcutManager manager)
		{
			// Removal goes by type only, so it drops whichever manager is stored under that type.
			mShortcutManagers.Remove(manager.shortcutType);
		}

        public static IShortcutItem GetShortcutItem(string shortcutType, Guid shortcutId)
        {
            var shortcutManager = GetManager(shortcutType);
            if (shortcutManager == null)
                return null;

            // Null when no manager is registered for the type; otherwise whatever that manager
            // returns for the id.
            return shortcutManager.GetItem(shortcutId);
        }

		#endregion


		#region Attributes

		private static Dictionary<string, IShortcutManager> mShortcutManagers = new Dictionary<string, IShortcutManager>();

		#endregion
	}

	/// <summary>
	/// A value type: the slot array, each item's info list and event arguments hold separate
	/// copies, so changing one copy leaves the others unchanged.
	/// </summary>
	public struct ShortcutInfo
	{
		#region Methods

		public bool IsSame(ShortcutInfo other)
		{
			// All four fields must match, so the same item in another cell or another
			// ShortcutSlots counts as a different entry.
			return  shortcutSlots == other.shortcutSlots 
				&&  shortcutItem == other.shortcutItem
				&&	row == other.row
				&&  column == other.column;
		}
		
		#endregion

		#region Attributes

		public ShortcutSlots shortcutSlots;
		public IShortcutItem shortcutItem;
		public int row;
		public int column;

		#endregion
	}

    [Serializable]
    public class ShortcutComponent
    {
        /// <summary>
        /// Null when the selected component does not implement IShortcutItem.
        /// </summary>
        public IShortcutItem shortcutItem { get { return shortcutComponent as IShortcutItem; } }

        [ComponentSelector(typeof(IShortcutItem))]
        public Component shortcutComponent;
    }

	[AddComponentMenu("NorneFen/NorneFen.GDK.ShortcutSlots")]
	[ExecuteInEditMode]
	[NetworkDataContainerBranch("ShortcutSlots")]
	public class ShortcutSlots : DataContainer, ITemplateInstanceSubData, INetworkDataContainer, NorneFen.Network.INetworkSystemLogger, IDataContainer
	{
		#region Static

		public static EventDelegates1<ShortcutSlots> onStaticChangeSlots = new EventDelegates1<ShortcutSlots>();

		#endregion

		#region Properties

		public ITemplateInstanceBase templateInstance { get { return owner; } }
		public LoginUser loginUser { get { return owner ? owner.loginUser : null; } }
        public NetworkDataStatus networkDataStatus { get { return mNetworkDataStatus; } }
	    public bool isLoadingLinkedNetworkData { get { return false; } }
	    public bool isDestroyedNetworkDataContainer { get { return this.IsDestroyedSubData(); } }
	    public bool ignoreNetworkSave { get { return false; } }
	    public virtual string debugInfo { get { return this.DebugInfo(); } }

		#endregion

        #region SubData

	    public string subDataName
	    {
	        get { return slotsName; }
            set { }
	    }

	    public Guid serverUserId { get; set; }

	    public Guid userId
	    {
	        get { return templateInstance == null ? Guid.Empty : templateInstance.userId; }
	        // The written value goes to serverUserId; the getter still reads the template
	        // instance.
	        set { serverUserId = value; }
	    }

        #endregion

		#region Network

		[UnityEngine.SerializeField]
        private NetworkDataStatus mNetworkDataStatus = new NetworkDataStatus();

		public virtual void OnPreSend(NorneFen.Network.RequestPacket request) {}
		public virtual void OnPostSend(NorneFen.Network.RequestPacket request) {}
        public virtual void OnPreReceive(NorneFen.Network.ResponsePacket response) {}
		public virtual void OnPostReceive(NorneFen.Network.ResponsePacket response) {}
        public virtual void OnRequestDeleteNetworkData(NorneFen.Network.RequestPacket request) {}
        public virtual void OnReceiveDeleteNetworkData(NorneFen.Network.ResponsePacket response) {}
        public virtual void OnSavedNetworkData(NorneFen.Network.ResponsePacket response) {}
        
        public bool backupWithSystemLog { get { return false; } }

        public bool SaveNetworkData(bool force = false)
        {
            return TemplateInstanceSubDataExtension.SaveNetworkData(this, force);
        }

        public bool LoadNetworkData(params Action<NorneFen.Network.RequestPacket, NorneFen.Network.ResponsePacket>[] onResponses)
        {
            return TemplateInstanceSubDataExtension.LoadNetworkData(this, onResponses);
        }

        #endregion

		#region Data

		[NetworkData(21)]
		public string[] itemList
		{
			get
			{
				// Flat index i is row i / columns and column i % columns, the same mapping GetSlot
				// uses.
				var list = new string[rows * columns];
				for (int i = 0; i < list.Length; i++)
				{
					var slot = GetItem(i);
					// Empty slots become empty strings; otherwise type "ItemShortcut" with its
					// Guid gives "ItemShortcut_" followed by the Guid's hyphenated text.
					list[i] = slot == null || string.IsNullOrEmpty(slot.shortcutType) ? string.Empty : slot.shortcutType + "_" + slot.shortcutId;
				}
				return list;
			}
			set
			{
				// Empty entries leave their slot unchanged, and entries beyond rows * columns
				// reach SetItem, which rejects them.
				for (int i = 0; i < value.Length; i++)
				{
					var itemKey = value[i];
					if (string.IsNullOrEmpty(itemKey))
						continue;

					// The key must split into exactly two parts, so a shortcut type containing '_'
					// cannot be restored.
					var splits = itemKey.Split('_');
					if( splits.Length != 2 )
					{
						LogMon.LogError("ShortcutSlots.set_itemList error : parse error itemKey (" + itemKey + ") in LoginUser (" + (owner && owner.loginUser != null ? owner.loginUser.userName : string.Empty) + ") !!!");
						continue;
					}


					// Candidates take precedence over the global managers for the same key.
					var 

                    shortcutItem = GetCandidate(itemKey);
                    if (shortcutItem == null)
                        shortcutItem = ShortcutGlobalManager.GetShortcutItem(splits[0], new Guid(splits[1]));

					if (shortcutItem == null)
					{
						LogMon.LogWarning("ShortcutSlots.set_itemList error : can't find itemKey (" + itemKey + ") in LoginUser (" + (owner && owner.loginUser != null ? owner.loginUser.userName : string.Empty) + ") !!!");
						continue;
					}
					
					IShortcutItem old;
					// Forced, so an item already in the slot is replaced; under noDuplication an
					// item already placed anywhere is refused and logged.
					if (!this.SetItem(shortcutItem, i, true, out old ) )
					{
						LogMon.LogError("ShortcutSlots.set_itemList error : ShortcutSlots.SetItem () failed - itemKey (" + itemKey + ") index (" + i + ") !!!");
						continue;
					}
				}
			}
		}

		#endregion

		#region Attributes
		
		public Character owner;
		public string slotsName = string.Empty;
		public int rows = 1;
		public int columns = 10;
		/// <summary>
		/// When true, an item may occupy at most one slot, checked against mSlotItems.
		/// </summary>
		public bool noDuplication = true;

		[AdvancedList]
		public List<ShortcutComponent> defaultShortcuts = new List<ShortcutComponent>();

		[AdvancedList]
		public List<ShortcutComponent> candidates = new List<ShortcutComponent>();

		/// <summary>
		/// Indexed [row, column]; null until InitalizeSlots runs, and sized from rows and columns
		/// at that moment.
		/// </summary>
		private ShortcutInfo[,] mSlots;

		public EventDelegates1<ShortcutInfo> onClickSlot = new EventDelegates1<ShortcutInfo>();
		public EventDelegates1<ShortcutSlots> onChangeSlots = new EventDelegates1<ShortcutSlots>();

		#endregion

		#region Setup

        public virtual void ClearSubData()
	    {
	        // Null is never added to mSlotItems, so the duplicate check lets null through and each
	        // forced call empties its slot.
	        for (int i = 0; i < rows * columns; i++)
	        {
	            IShortcutItem old;
                SetItem(null, i, true, out old);
	        }
        }

        public virtual void AddSystemLogValue(NorneFen.Network.NetworkSystemLog systemLog, string key) {}

		/// <summary>
		/// Holds each item currently placed; read by the noDuplication checks in AddItem and
		/// SetItem.
		/// </summary>
		private HashSet<IShortcutItem> mSlotItems = new HashSet<IShortcutItem>();

		protected void OnAddedItem(ShortcutInfo shortcutInfo)
		{
		}

		protected void OnRemovedItem(ShortcutInfo shortcutInfo)
		{ 
		}

        public virtual IShortcutItem GetShortcutCandidate(ShortcutComponent candidate)
        {
            return candidate.shortcutItem;
        }

        #endregion

        #region MonoBehaviour

        protected virtual void Awake()
		{
            if (!owner)
                owner = GetComponentInParent<Character>();

            // In the editor only the owner is looked up; slots are built only in play mode.
            if (!Application.isPlaying)
                return;

            if (owner)
                owner.AddSubData(this);
            
            InitalizeSlots();
		}

        protected virtual void InstantiateFromCache()
	    {
            InitalizeSlots();
        }

        protected virtual void Start()
        {
            if (!Application.isPlaying)
                return;
        }

		protected virtual void OnDestroy()
		{
            ClearSlots();
		}

        protected virtual void OnReturnToCache()
	    {
            ClearSlots();
        }

        protected virtual void Update()
		{
            if (!Application.isPlaying)
            {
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

        protected void InitalizeSlots()
        {
            // A new array replaces the old one without notifying items already placed; ClearSlots
            // is what detaches them.
            mSlots = new ShortcutInfo[rows, columns];
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    mSlots[row, column] = new ShortcutInfo();
                    mSlots[row, column].shortcutSlots = this;
                    mSlots[row, column].row = row;
                    mSlots[row, column].column = column;
                }
            }

            for (int i = 0; i < defaultShortcuts.Count; i++)
            {
                var defaultComp = defaultShortcuts[i];
                if (defaultComp.shortcutItem != null) {
                    IShortcutItem old;
                    // Default i goes to flat slot i, so entries beyond rows * columns are rejected
                    // by SetItem.
                    SetItem(defaultComp.shortcutItem, i, true, out old);
                }
            }
        }

        public void ClearSlots()
        {
            if (mSlots == null)
                return;

            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    // slot is a copy, so it still holds the item for RemovedItem and
                    // _RemoveShortcut after the array entry is cleared below.
                    var slot = mSlots[row, column];
                    if (slot.shortcutItem == null)
                        continue;

                    RemovedItem(slot);
                    slot.shortcutItem._RemoveShortcut(slot);
                    mSlots[row, column].shortcutItem = null;
                }
            }
        }
		#endregion

		#region Methods

		protected ShortcutInfo GetSlot(int index)
		{
			// Out-of-range indices yield an empty ShortcutInfo whose shortcutItem is null, so
			// GetItem returns null.
			if (index < 0 || index >= rows * columns)
				return new ShortcutInfo();

			var row = index / columns;
			var column = index % columns;
			return mSlots[row, column];
		}

		protected ShortcutInfo GetSlot(int row, int column)
		{
			if (row < 0 || row >= rows || column < 0 || column >= columns)
				return new ShortcutInfo();

			return mSlots[row, column];
		}

		public IShortcutItem GetItem(int index)
		{
			return GetSlot(index).shortcutItem;
		}

		public IShortcutItem GetItem(int row, int column)
		{
			return GetSlot(row, column).shortcutItem;
		}

        public bool AddItem(IShortcutItem item, out ShortcutInfo shortcutInfo)
        {
            shortcutInfo = new ShortcutInfo();

            // Fills the first empty slot in row-major order; false when the item is already placed
            // under noDuplication or the grid is full.
            if (noDuplication && mSlotItems.Contains(item))
                return false;

            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    if (mSlots[row, column].shortcutItem == null)
                    {
                        mSlots[row, column].shortcutItem = item;
                        // The item receives a copy taken after it was stored in the slot, so that
                        // copy names the item.
                        item._AddShortcut(mSlots[row, column]);
                        AddedItem(mSlots[row, column]);
                        shortcutInfo = mSlots[row, column];
                        return true;
                    }
                }
            }

            return false;
        }

		public bool SetItem(IShortcutItem item, int index, bool force, out IShortcutItem oldItem)
		{
			oldItem = null;
			// The duplicate check comes first, so under noDuplication even putting an item back
			// into its own slot fails.
			if( noDuplication && mSlotItems.Contains(item) )
				return false;

			// With 10 columns, index 13 gives row 1, column 3; a negative index gives a negative
			// row or column and is rejected below.
			var row = index / columns;
			var column = index % columns;

			if (row < 0 || row >= rows || column < 0 || column >= columns)
				return false;

			oldItem = mSlots[row, column].shortcutItem;
			if (oldItem != null && !force)
				return false;

            if (oldItem != null)
            {
                // RemovedItem runs before _RemoveShortcut because it searches the item's
                // shortcutInfoList for this slot's entry.
                RemovedItem(mSlots[row, column]);
                oldItem._RemoveShortcut(mSlots[row, column]);
            }

            mSlots[row, column].shortcutItem = item;
			if (item != null)
            {
                item._AddShortcut(mSlots[row, column]);
                AddedItem(mSlots[row, column]);
            }

			return true;
		}

		public virtual void OnClickSlot(int index)
		{
            // Listeners are told even for an empty slot; the item's OnClick receives the same slot
            // info.
            onClickSlot.Invoke(GetSlot(index));
            // The shortcut placed in the slot is used.
            if (GetItem(index) != null)
                GetItem(index).OnClick(GetSlot(index));
		}

		private void AddedItem(ShortcutInfo shortcutInfo)
		{
			if (!mSlotItems.Contains(shortcutInfo.shortcutItem))
				mSlotItems.Add(shortcutInfo.shortcutItem);

			OnAddedItem(shortcutInfo);
			// Unlike RemovedItem, adding also raises the static onStaticChangeSlots event.
			onChangeSlots.Invoke(this);
			onStaticChangeSlots.Invoke(this);
			this.MakeDirty();
		}

		private void RemovedItem(ShortcutInfo shortcutInfo)
		{
			var item = shortcutInfo.shortcutItem;
			if (!mSlotItems.Contains(item))
				return;

			// The item leaves the set only when its own list still holds an entry identical to
			// this slot; with no match nothing is raised or marked dirty.
			for (var i = 0; i < item.shortcutInfoList.Count; ++i)
			{
				if (item.shortcutInfoList[i].IsSame(shortcutInfo))
				{
					mSlotItems.Remove(item);
					OnRemovedItem(shortcutInfo);
					onChangeSlots.Invoke(this);
					this.MakeDirty();
					break;
				}
			}
		}
		
		public IShortcutItem GetCandidate(string shortcutKey)
		{
			for (int i = 0; i < candidates.Count; i++)
			{
				var candidate = candidates[i].shortcutItem;
				if (candidate == null || string.IsNullOrEmpty(candidate.shortcutType))
					continue;
				
				// Built the same way as the itemList getter's keys, so saved strings match
				// candidates exactly.
				var key = candidate.shortcutType + "_" + candidate.shortcutId;
				if (key == shortcutKey)
					return candidate;
			}

			return null;
		}

		#endregion
	}
}
