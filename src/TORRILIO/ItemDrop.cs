/*
 * Defines a drop-table component that is at once a template and a network-backed instance, plus
 * its data sheet and manager. ItemDrop inherits item spawning from ItemSpawnerGeneric over
 * ItemDropData entries and adds its own steps: copying drop values onto spawned items, estimating
 * the bag slots a drop may need, and granting rewards all-or-nothing into a character's inventory.
 * Template state is a serialized template id paired with a runtime instance id. The template
 * property resolves and caches the template through the TemplateAndInstanceManager singleton,
 * which ItemDropManager supplies. Network save, load and system-log calls go through
 * TemplateInstanceExtension helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.Network;
using NorneFen.GDK;

namespace TORRILIO
{
	public class ItemDrop : ItemSpawnerGeneric<ItemDropData>, ITemplate<ItemDrop>, ITemplateInstance<ItemDrop>, ITemplateBase, IDataContainer, ITemplateInstanceBase, INetworkDataContainer, INetworkSystemLogger
	{
#region External
		/// <summary>
		/// Serialized display name; templateName falls back to the GameObject name when this is
		/// null or empty.
		/// </summary>
		[SerializeField]
		[NorneFen.Localization]
		public string _templateName;
		
	    public ItemDrop _origin;

	    /// <summary>
	    /// Not serialized, and changed only through the instanceId setter, which passes it by ref
	    /// to _ChangedInstanceId.
	    /// </summary>
	    Guid _instanceId;
	    [DisplayMember("instanceId")]
	    public bool displayInstanceId;
#endregion

#region ITemplateInstance
		EventDelegates1<ITemplateInstanceBase> mOnRemovedInstance = new EventDelegates1<ITemplateInstanceBase>();
        public EventDelegates1<ITemplateInstanceBase> onRemovedInstance { get { return mOnRemovedInstance; } }
		
        [DataObservable]
        public string prefabName
        {
            get
            {
                return name;
            }
            set
            {
            }
        }

        /// <summary>
        /// Kept as a string so it serializes; a new Guid is generated when the field initializes,
        /// and templateId parses the string again on every read.
        /// </summary>
        [Guid]
        [SerializeField]
        string _templateId = Guid.NewGuid().ToString();
        public virtual Guid templateId
        {
            get { return new Guid(_templateId); }
            set
            {
                // Setting the same id is a no-op; a real change is allowed only outside play mode,
                // otherwise it throws.
                if (_templateId != value.ToString())
                {
                    if (Application.isPlaying)
                        throw new Exception("Template.set_templateId exception : can't change template id when playing !!!");
                    _templateId = value.ToString();
                }
            }
        }

        [DataObservable]
        public virtual string templateName
        {
            get { return string.IsNullOrEmpty(_templateName) ? prefabName : _templateName; }
            set { _templateName = value; }
        }

        public ItemDrop origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        public virtual ITemplateManager templateManager { get { return TemplateAndInstanceManager<ItemDrop>.instance; } }

        public virtual Guid instanceId
        {
            get { return _instanceId; }
            set
            {
                this._ChangedInstanceId(value, ref _instanceId);
            }
        }

        public GuidList idPair
        {
            // Packs the instance id first and the template id second, and the setter unpacks them
            // in that order, so in play mode a different template id makes the setter throw after
            // instanceId has already changed.
            get { return new GuidList(instanceId, templateId); }
            set
            {
                instanceId = value.guid1;
                templateId = value.guid2;
            }
        }

        public bool addedToManager { get; set; }

        public System.Guid serverUserId { get; set; }
        public virtual System.Guid userId
        {
            // loginUser always returns null in this class, so userId reads Guid.Empty; writes go
            // to serverUserId instead.
            get { return loginUser == null ? System.Guid.Empty : loginUser.userId; }
            set { serverUserId = value; }
        }

		public virtual bool useSystemLog { get { return this.UseSystemLog(); } }

		NetworkSystemLogs mSystemLogs = new NetworkSystemLogs();
	    public NetworkSystemLogs systemLogs { get { return mSystemLogs; } }

		public virtual bool isLoadingLinkedNetworkData { get { return false; } }

		public Dictionary<string, ITemplateInstanceSubData> subDataDict { get; set; }
		public List<ITemplateInstanceSubData> subDataList { get; set; }

		public virtual NorneFen.ITemplateInstanceManagerBase instanceManager 
		{ 
            get { return TemplateAndInstanceManager<ItemDrop>.instance; }
		}

        public virtual string debugInfo
        {
			get { return this.DebugInfo(); }
        }

		ItemDrop mTemplate;
		[DataObservable]
		public ItemDrop template
		{
			get
			{ 
				// The cached template is fetched again from the manager when it is missing or its
				// id no longer matches templateId, for example after idPair assigns a new template
				// id.
				if (mTemplate == null || mTemplate.templateId != templateId)
					mTemplate = TemplateAndInstanceManager<ItemDrop>.instance.GetTemplate(templateId);

				return mTemplate;
			}
		    set
		    {
				if (mTemplate == value)
					return;

				// Copies the new template's id into templateId (Guid.Empty for null); in play mode
				// a different id makes that setter throw, and UpdateData never runs.
				mTemplate = value;
				templateId = mTemplate == null ? Guid.Empty : mTemplate.templateId;

				// Reads back through the getter, which keeps mTemplate because its id now matches.
				if (template != null)
	                template.UpdateData();
			}
		}

		public virtual void OnCreatedInstance()
		{
		}

		public virtual void OnRemovedInstance()
        {
        }

        public virtual void OnReceiveSubData(ITemplateInstanceSubData subData, string error)
        {
        }
#endregion

#region MonoBehaviour
		protected virtual void OnDestroy()
		{
			// Only instances registered with the manager unregister themselves when the GameObject
			// is destroyed.
			if (addedToManager && instanceManager != null)
				instanceManager.RemoveInstance(this, false);
		}
#endregion

#region ITemplateInstanceSubData
		public LoginUser loginUser { get { return null; } }

		public bool isDestroyedNetworkDataContainer { get { return this.IsDestroyedTemplateInstance(); } }
		public bool ignoreNetworkSave { get { return false; } }
#endregion

#region INetworkDataContainer
		
		[SerializeField]
		NetworkDataStatus mNetworkDataStatus = new NetworkDataStatus();
        public NetworkDataStatus networkDataStatus { get { return mNetworkDataStatus; } }

		public virtual void OnPreSend(RequestPacket request) { }
		public virtual void OnPostSend(RequestPacket request) { }
		public virtual void OnPreReceive(ResponsePacket response) { }
		public virtual void OnPostReceive(ResponsePacket response) { }
		public virtual void OnRequestDeleteNetworkData(RequestPacket request) { }
		public virtual void OnReceiveDeleteNetworkData(ResponsePacket response) { }

		public virtual void OnSavedNetworkData(ResponsePacket response) { }

		public bool SaveNetworkData(bool force = false)
		{
			return TemplateInstanceExtension.SaveNetworkData(this, force);
		}

		public bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses)
		{
			return TemplateInstanceExtension.LoadNetworkData(this, onResponses);
		}
#endregion

		/// <summary>
		/// Both base interfaces declare gameObject, so each explicit implementation maps to this
		/// component's own GameObject.
		/// </summary>
		GameObject ITemplateBase.gameObject { get { return base.gameObject; } }
		GameObject ITemplateInstanceBase.gameObject { get { return base.gameObject; } }
		
        /// <summary>
        /// Returns the spawnRate of the first entry whose item template matches, skipping entries
        /// with no item; returns 0 when none match.
        /// </summary>
        public float GetDropRate(Guid itemTemplateId)
        {
            for (int iSpawn = 0; iSpawn < spawnDataList.Count; iSpawn++)
            {
                NorneFen.GDK.Item item_i = spawnDataList[iSpawn].item;
                if (item_i && item_i.templateId == itemTemplateId)
                    return spawnDataList[iSpawn].spawnRate;
            }

            return 0F;
        }

        protected override void OnSpawnItem(NorneFen.GDK.Item _item, ItemDropData spawnData)
        {
            base.OnSpawnItem(_item, spawnData);

            // Assumes every spawned item is an TORRILIO Item; any other type makes item null and the
            // next line throws.
            Item item = _item as Item;
            // Copies the drop-table values onto the spawned item; baseDropCount records the count
            // the base spawn gave it.
            item.enchantLevel = spawnData.enchantLevel;
            item.baseDropRate = spawnData.spawnRate;
            item.resultDropRate = spawnData.resultDropRate;
            item.randomDropValue = spawnData.randomDropValue;
            item.baseDropCount = item.itemCount;

            // spawnData is cleared only after all its values have been copied onto the item.
            spawnData.Clear();
        }

        /// <summary>
        /// Estimates the bag slots needed for count rolls of this drop. With isInventory set, items
        /// that do not occupy inventory slots are left out, and dice types other than Each and
        /// FixedCount give 0.
        /// </summary>
        public int GetMaxItemBagSlot(int count, bool isInventory)
        {
            if (diceType == ItemDiceType.Each)
            {
                int requireSlot = 0;
                foreach (ItemDropData spawnData_i in spawnDataList)
                {
                    Item item_i = spawnData_i.item as Item;
                    if (item_i == null || isInventory && !item_i.occupiesInventorySlot)
                        continue;

                    // Each mode adds up entries one by one: itemCount.y × count items split into
                    // stacks, e.g. itemCount.y 5, count 3 and maxStackCount 10 give 15 items in 2
                    // slots.
                    int requireItemCount = (int)spawnData_i.itemCount.y * count;
                    requireSlot += Mathf.CeilToInt((float)requireItemCount / item_i.maxStackCount);
                }

                return requireSlot;
            }
            else if (diceType == ItemDiceType.FixedCount)
            {
                // FixedCount mode: maxDrop picks per roll, scaled by the number of rolls.
                int maxDrop_i = maxDrop * count;

                int canFillCount = 0, requireSlot = 0;
                float maxPercent = 0F;
                foreach (ItemDropData spawnData_i in spawnDataList)
                {
                    Item item_i = spawnData_i.item as Item;
                    if (item_i == null || isInventory && !item_i.occupiesInventorySlot)
                        continue;

                    requireSlot++;
                    // percent is the share of one stack the entry can fill; a zero maxStackCount
                    // counts as 0.
                    float percent = item_i.maxStackCount == 0 ? 0 : spawnData_i.itemCount.y / item_i.maxStackCount;
                    if (percent > maxPercent)
                        maxPercent = percent;
                }
                if (requireSlot == 0)
                    return 0;
                // When one pick can exceed a stack, every pick is sized as the largest, e.g.
                // maxPercent 1.5 with 4 picks needs 6 slots.
                if (maxPercent >= 1F)
                    return Mathf.CeilToInt(maxPercent * maxDrop_i);
                // With fewer picks than eligible entries, each pick can at worst take a slot of
                // its own.
                if (maxDrop_i < requireSlot)
                    return maxDrop_i;


                // Keeps one slot for each other entry and spreads the largest entry over the rest:
                // maxDrop_i 6, requireSlot 3 and maxPercent 0.5 give usableDrop 4, ceil(0.5×4)=2,
                // plus the 2 kept slots, so 4.
                int usableDrop = maxDrop_i - (requireSlot - 1);

                // When maxPercent is 0, the largest entry still takes one slot.
                if (maxPercent == 0F)
                    canFillCount = 1;
                else
                    canFillCount = Mathf.CeilToInt(maxPercent * usableDrop);

                canFillCount += maxDrop_i - usableDrop;

                return canFillCount;
            }

            return 0;
        }

        /// <summary>
        /// Passes the rate cap, the rate scale and an optional per-entry rate adjuster on to
        /// SpawnItems; the overload below passes only the list.
        /// </summary>
        public void AddDropItems(List<Item> dropItems, float maxRate = 1F, float rateScale = 1F, Func<ItemDropData, float> onAdjustRate = null)
        {
            this.SpawnItems<Item>(dropItems, maxRate, rateScale, onAdjustRate);
        }

        public void AddDropItems(List<Item> dropItems)
        {
            this.SpawnItems<Item>(dropItems);
        }
        
        
        /// <summary>
        /// Shared scratch list, cleared at the start and end of each RewardItems call.
        /// </summary>
        List<Item> mRewardItems = new List<Item>();
        public bool RewardItems(Character character, int itemCount, string shortMessage, string fullMessage, params string[] logValues)
        {
            bool canAddItem = true;
            // Rejects the call before spawning when the inventory has fewer empty slots than items
            // to grant, and shows a popup.
            if (character.itemInventory.emptySlots < itemCount)
            {
                NorneFen.UI.UIManager.instance.AddPopupMessage("Popup/Message/Inventory/ErrorNoSlot");
                return false;
            }
            mRewardItems.Clear();
            SpawnItemsFixedCount<Item>(mRewardItems, itemCount, true);

            // Every item is checked before any is added, so a partial grant cannot happen at this
            // stage.
            for (int iItem = 0; iItem < mRewardItems.Count; iItem++)
            {
                if (character.itemInventory.CanAddItem(mRewardItems[iItem]))
                    continue;

                canAddItem = false;
                break;
            }

            if (canAddItem == false)
            {
                // If any item does not fit, every spawned item has its network data deleted with
                // an Error log whose short message ends in .Failure, and nothing is granted.
                for (int iItem = 0; iItem < mRewardItems.Count; iItem++)
                {
                    mRewardItems[iItem].DeleteNetworkData(true, D.selfCharacter, NetworkSystemLogLevel.Error, 
                        shortMessage + ".Failure", fullMessage, logValues);
                }
                mRewardItems.Clear();
                return false;
            }

            // The reward dialog is shown before the items are added.
            UIDlgRewardItem.Play(mRewardItems, "RewardItem", null, null, null);

            for (int iItem = 0; iItem < mRewardItems.Count; iItem++)
            {
				// Items flagged dropAsUnknown are made unknown before they enter the inventory.
				if (mRewardItems[iItem].dropAsUnknown)
					mRewardItems[iItem].isUnknown = true;
	
                if (character.useSystemLog)
                    character.AddSystemLog(NetworkSystemLogLevel.Information, shortMessage, fullMessage, logValues)
                        .AddLogValues(mRewardItems[iItem], "Item");

                // A failed AddItem here is only logged; the method still returns true.
                if (character.itemInventory.AddItem(mRewardItems[iItem], true, null, shortMessage) == false)
                    LogMon.LogError("ItemDrop.RewardItems() error : ItemBag.AddItem(" + mRewardItems[iItem].templateName + ") failed !!!", mRewardItems[iItem]);
            }
            mRewardItems.Clear();

            return true;
        }

        
        /// <summary>
        /// Adds Key.TemplateId and Key.TemplateName, and adds Key.InstanceId only for a registered
        /// instance with a non-empty id.
        /// </summary>
        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            if (addedToManager && instanceId != Guid.Empty)
            {
                systemLog.AddLogValue(key + ".InstanceId", instanceId.ToString());
            }
            systemLog.AddLogValue(key + ".TemplateId", templateId.ToString());
            systemLog.AddLogValue(key + ".TemplateName", templateName);
        }
	}

    [Serializable]
    public class ItemDropDataSheet : TemplateDataSheet<ItemDrop>
    {
    }

    public class ItemDropManager : TemplateAndInstanceManager<ItemDrop>
    {
        [DataSheet]
        public ItemDropDataSheet _dataSheet = new ItemDropDataSheet();

        /// <summary>
        /// Casts the shared manager singleton, giving null when that singleton is not an
        /// ItemDropManager.
        /// </summary>
        public static ItemDropManager instance { get { return TemplateAndInstanceManager<ItemDrop>.instance as ItemDropManager; } }
        
        public override string templateType { get { return "ItemDrop"; } }
        public override Type templateDataType { get { return typeof(ItemDrop); } }

        public override TemplateDataSheet<ItemDrop> dataSheet { get { return _dataSheet; } }

        protected override void OnSetupPrefab(ItemDrop prefab, List<string> prefabRoots)
        {
            base.OnSetupPrefab(prefab, prefabRoots);
        }
    }
}
