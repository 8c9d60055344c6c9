/*
 * Defines item exchange recipes and the slots that run them over time. ItemExchangeData is one
 * recipe: it checks whether bags hold enough items (IsExchangable), pulls items out for a slot
 * (ExtractItemsInBags), or performs an immediate trade that removes everything by count and
 * creates the target (ExchangeItem). ItemExchangeBase and ItemExchangeGeneric hold lists of
 * recipes looked up by index or by exchangeId. ItemExchangeSlot binds one recipe by id and moves
 * through PlayExchange, then either CompleteExchange or CancelExchange. Play moves extracted
 * source instances into the slots' container, records consumed templates by count and starts a
 * countdown timer. Complete creates the result and deletes the sources, while Cancel returns
 * sources and recreated consumed items to a bag and clears the slot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NorneFen;
using NorneFen.Util;
using NorneFen.Network;

namespace NorneFen.GDK
{
    /// <summary>
    /// A recipe made of serialized fields. The two private lists are scratch buffers shared by
    /// ExtractItemsInBags, FindItemsInBags, ExtractItem and RemoveItemsInBags, so their contents
    /// last only until the next of those calls clears them.
    /// </summary>
    [Serializable]
    public class ItemExchangeData : IDataContainer
    {
        public string       exchangeName = "ItemExchange_Dummy";
		/// <summary>
		/// A fresh Guid string is generated for each new instance; slots store this value and find
		/// the recipe again through an ordinal match in GetExchange(string).
		/// </summary>
		[Guid]
        public string       exchangeId = System.Guid.NewGuid().ToString();
        public bool         enabled = true;
        [DataObservable]
        public ItemReferer  targetItem = new ItemReferer();
        [DataObservable]
        public ItemReferer  upgradeItem = new ItemReferer();
        public bool         consumeUpgradeItem = true;
        [AdvancedList("", true)]
        public List<ItemReferer>    sourceItems = new List<ItemReferer>();
        [AdvancedList("", true)]
        public List<ItemReferer>    consumeItems = new List<ItemReferer>();
        /// <summary>
        /// Seconds; OnChangeExchangeData seeds the slot timer's start value from this.
        /// </summary>
        public float        duration = 60f;

        public bool         useStack = false;
        /// <summary>
        /// When useStack is true, IsExchangable and ExchangeItem refuse unless stackCount is at
        /// least targetItem.itemCount; for example, stackCount 3 with a target count of 5 fails.
        /// </summary>
        public int          stackCount = 0;

        private List<Item> mTempItemList = new List<Item>();
        private List<Item> mExtractedItemList = new List<Item>();
        
        [DataObservable]
        public TimeSpan     exchangeDuration { get { return TimeSpan.FromSeconds(duration); } }

        public ItemExchangeData()   { }

        /// <summary>
        /// The single point where RemoveItemsInBags lowers a stack. The base version only subtracts
        /// from itemCount; subclasses can override it to change how a stack shrinks.
        /// </summary>
        protected virtual void DecreaseItemCount(Item item, int itemCount)
        {            
            item.itemCount -= itemCount;            
        }

		/// <summary>
		/// Appends to items without clearing it, and does no availability check, so PlayExchange
		/// calls IsExchangable first. Shortfalls in removal are logged and the method carries on.
		/// With no bags nothing happens.
		/// </summary>
		public void ExtractItemsInBags(List<Item> items, params ItemBag[] itemBags)
		{
            // Every lookup and removal below spans all the bags, so the work is done once.
            if (itemBags.Length > 0)
            {
                mTempItemList.Clear();
                mExtractedItemList.Clear();

                if (upgradeItem.isValid)
                {
                    if (consumeUpgradeItem)
                    {
                        // The result is the count that could not be removed, so any nonzero value
                        // means the bags held too few.
                        var result = RemoveItemsInBags("ItemExchange.Consume", upgradeItem.templateGuid, upgradeItem.itemCount, itemBags);
                        if (result != 0)
                            LogMon.LogError("ItemExchangeData.ExtractsInBags() error : UpgradeItem.RemoveItemsInBag() returns (" + result.ToString() + "), ItemExchange (" + exchangeName + ") !!!");
                    }
                    else
                    {
                        // A kept upgrade item is treated like a source: gather every matching
                        // stack across the bags, then pull out exactly the required count.
                        FindItemsInBags(upgradeItem.templateGuid, itemBags, mTempItemList);
                        ExtractItem(mTempItemList, upgradeItem.itemCount, mExtractedItemList);
                        items.AddRange(mExtractedItemList);
                    }
                }

                for (int j = 0; j < sourceItems.Count; j++)
				{
                    var source = sourceItems[j];

                    // ExtractItem appends, so both lists are emptied for each source to stop one
                    // source's stacks leaking into the next.
                    mTempItemList.Clear();
                    mExtractedItemList.Clear();
                    FindItemsInBags(source.templateGuid, itemBags, mTempItemList);

                    ExtractItem(mTempItemList, source.itemCount, mExtractedItemList);
                    items.AddRange(mExtractedItemList);
				}

                for (int j = 0; j < consumeItems.Count; j++)
                {
                    var consume = consumeItems[j];

                    var result = RemoveItemsInBags("ItemExchange.Consume", consume.templateGuid, consume.itemCount, itemBags);
                    if (result != 0)
                        LogMon.LogError("ItemExchangeData.ExtractsInBags() error : ConsumeItem.RemoveItemsInBag() returns (" + result.ToString() + "), ItemExchange (" + exchangeName + ") !!!");
                }
            }
		}

        /// <summary>
        /// Appends in bag order. The local bagItems list keeps this from touching the scratch
        /// lists, which callers pass in as resultItems.
        /// </summary>
        private void FindItemsInBags(Guid templateId, ItemBag[] itemBags, List<Item> resultItems)
        {
            var bagItems = new List<Item>();
            for (int i = 0; i < itemBags.Length; i++)
            {
                bagItems.Clear();
                itemBags[i].FindItems(templateId, bagItems);
                resultItems.AddRange(bagItems);
            }
        }

        /// <summary>
        /// Walks stacks in order, taking whole stacks and removing them from their bag while they
        /// fit. The first stack that is larger than the remainder is split instead. For example,
        /// with a need of 5 and stacks of 3 and 4, the 3-stack is taken whole (remain 2), then
        /// SplitItem(2) on the 4-stack supplies the rest. If the stacks run out first, fewer items
        /// are extracted without any report.
        /// </summary>
        private void ExtractItem(List<Item> items, int itemCount, List<Item> resultItems)
		{
            var remainCount = itemCount;

            for (int i = 0; i < items.Count; i++)
			{
				var item = items[i];

                // Checked before each stack, so a required count of 0 extracts nothing.
                if (remainCount == 0)
                    break;

                if (remainCount >= item.itemCount)
                {
                    remainCount -= item.itemCount;
                    resultItems.Add(item);
                    // Safe to remove during the loop because items is a separate list filled by
                    // FindItemsInBags, not the bag's own storage.
                    item.itemBag.RemoveItem(item);
                }
                else
                {
                    resultItems.Add(item.SplitItem(remainCount));

                    remainCount = 0;
                }
			}
		}

        /// <summary>
        /// Only reads the bags. When itemCounts is given, it records the total found for each
        /// template it checks. Each requirement is compared with the full bag total on its own, so
        /// requirements that share a template are not added together, and the dictionary keeps the
        /// last total written for that template.
        /// </summary>
        public virtual bool IsExchangable(Dictionary<Guid, int> itemCounts, params ItemBag[] itemBags)
        {
            if (useStack && stackCount < targetItem.itemCount)
                return false;

            if (upgradeItem.isValid)
            {
                var count = GetItemCountInBags(upgradeItem.templateGuid, itemBags, itemCounts);
                if (count < upgradeItem.itemCount)
                    return false;
            }

            for (int i = 0; i < sourceItems.Count; i++)
            {
                var item = sourceItems[i];

                var count = GetItemCountInBags(item.templateGuid, itemBags, itemCounts);
                if (count < item.itemCount)
                    return false;
            }

            for (int i = 0; i < consumeItems.Count; i++)
            {
                var item = consumeItems[i];

                var count = GetItemCountInBags(item.templateGuid, itemBags, itemCounts);
                if (count < item.itemCount)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sums matching counts over every bag and overwrites any earlier entry for the template in
        /// itemCounts.
        /// </summary>
        private int GetItemCountInBags(Guid templateId, ItemBag[] itemBags, Dictionary<Guid, int> itemCounts)
        {
            var count = 0;
            for (int i = 0; i < itemBags.Length; i++)
            {
                var bag = itemBags[i];
                count += bag.GetItemCount(templateId);
            }

            if (itemCounts != null)
                itemCounts[templateId] = count;

            return count;
        }

        /// <summary>
        /// Trades at once, with no slot and no timer. The upgrade item is removed by count whatever
        /// consumeUpgradeItem says, and sources are removed rather than kept. The method returns
        /// null at the first requirement that leaves a remainder. It has no availability check of
        /// its own; IsExchangable gives that answer without changing anything.
        /// </summary>
        public Item ExchangeItem(params ItemBag[] itemBags)
        {
            if (useStack && stackCount < targetItem.itemCount)
                return null;

            if (upgradeItem.isValid)
            {
                var result = RemoveItemsInBags("ExchangeItem.Upgrade", upgradeItem.templateGuid, upgradeItem.itemCount, itemBags);
                if (result != 0)
                    return null;
            }

            for (int i = 0; i < sourceItems.Count; i++)
			{
                var item = sourceItems[i];
                var result = RemoveItemsInBags("ExchangeItem.Source", item.templateGuid, item.itemCount, itemBags);
				if (result != 0)
					return null;
			}

            for (int i = 0; i < consumeItems.Count; i++)
            {
                var item = consumeItems[i];
                var result = RemoveItemsInBags("ExchangeItem.Consume", item.templateGuid, item.itemCount, itemBags);
                if (result != 0)
                    return null;
            }

            ITemplateInstanceBase itemSystemLogOwner = null;
            // Uses the Unity object truth test on the first bag; that bag's owner, if any,
            // receives the exchange log.
            if (itemBags.Length > 0 && itemBags[0])
                itemSystemLogOwner = itemBags[0].owner;

            // The result is a new instance with a fresh Guid, given the recipe's count and set up
            // before it is returned.
            var resultItem = ItemManager.instance.CreateInstance(targetItem.templateGuid, Guid.NewGuid());
            resultItem.itemCount = targetItem.itemCount;
            resultItem.SetupItem(true);
            
            // Logs on the bag owner when it logs; otherwise on the new item itself.
            if (itemSystemLogOwner != null && itemSystemLogOwner.useSystemLog)
                itemSystemLogOwner.AddSystemLog(NetworkSystemLogLevel.Information, "ExchangeItem.Target", string.Empty, "ExchangeName", exchangeName).AddLogValues(resultItem, "Item");
            else if(resultItem.useSystemLog)
                resultItem.AddSystemLog(NetworkSystemLogLevel.Information, "ExchangeItem.Target", string.Empty, "ExchangeName", exchangeName);

			return resultItem;
		}

        /// <summary>
        /// Returns how many could not be removed, with 0 meaning success. Bags and stacks are
        /// scanned in order. For example, with a need of 5, where bag 1 holds a 2-stack and bag 2 a
        /// 10-stack, the 2-stack is emptied (remain 3), then 3 is taken from the 10-stack (remain
        /// 0).
        /// </summary>
        private int RemoveItemsInBags(string logMessage, Guid templateId, int itemCount, ItemBag[] itemBags)
        {
            var remainCount = itemCount;

            for (int i = 0; i < itemBags.Length; i++)
            {
                var itemBag = itemBags[i];

                // Reuses the recipe scratch list. ExtractItemsInBags calls this only before it
                // fills that list or just before clearing it again, so the reuse does not disturb
                // it.
                mTempItemList.Clear();
                itemBag.FindItems(templateId, mTempItemList);

                for (int j = 0; j < mTempItemList.Count; j++)
                {
                    var item = mTempItemList[j];

                    // This stack covers what is left, so only the remainder is taken and the stack
                    // scan stops.
                    if (remainCount <= item.itemCount)
                    {
                        if (item.owner != null && item.owner.useSystemLog)
                            item.owner.AddSystemLog(NetworkSystemLogLevel.Information, logMessage, string.Empty, "ExchangeName", exchangeName).AddLogValues(item, "Item");
                        else if(item.useSystemLog)
                            item.AddSystemLog(NetworkSystemLogLevel.Information, logMessage, string.Empty, "ExchangeName", exchangeName);

                        DecreaseItemCount(item, remainCount);
                        remainCount = 0;
                        break;
                    }
                    else
                    {
                        // The stack is smaller than the need, so all of it counts and the scan
                        // moves on to the next stack.
                        remainCount -= item.itemCount;

                        if (item.owner != null && item.owner.useSystemLog)
                            item.owner.AddSystemLog(NetworkSystemLogLevel.Information, logMessage, string.Empty, "ExchangeName", exchangeName).AddLogValues(item, "Item");
                        else if(item.useSystemLog)
                            item.AddSystemLog(NetworkSystemLogLevel.Information, logMessage, string.Empty, "ExchangeName", exchangeName);

                        DecreaseItemCount(item, item.itemCount);
                    }
                }

                // Further bags are skipped once the need is met; the outer loop otherwise runs
                // through every bag.
                if (remainCount == 0)
                    break;
            }

            return remainCount;
        }
    }

    /// <summary>
    /// A collection of recipes reached by index or by exchangeId. Slots resolve their recipe
    /// through GetExchangeData(string).
    /// </summary>
    public abstract class ItemExchangeBase : DataContainer
    {
        public bool isUpgrade;
        
        /// <summary>
        /// The attribute names the SwapSourcesAndConsumes method below.
        /// </summary>
        [EditorButton("SwapSourcesAndConsumes")]
        public bool swapSourcesAndConsumes = false;

        protected ItemExchangeBase() { }

        public EventDelegates2<ItemExchangeBase, ItemExchangeData> onBaseExchangeItem = new EventDelegates2<ItemExchangeBase, ItemExchangeData>();

        /// <summary>
        /// Swaps the two list references in every recipe, so items that were held as instances
        /// become items removed by count, and the reverse. Calling it twice restores the original
        /// lists.
        /// </summary>
        public void SwapSourcesAndConsumes()
        {
            for (int i = 0; i < exchangeCount; i++)
            {
                var exchange = GetExchangeData(i);

                var tempConsumes = exchange.sourceItems;
                exchange.sourceItems = exchange.consumeItems;
                exchange.consumeItems = tempConsumes;
            }
        }

        public abstract int exchangeCount { get; }

        public abstract ItemExchangeData GetExchangeData(int index);

        public abstract ItemExchangeData GetExchangeData(string exchangeId);
    }

    /// <summary>
    /// The concrete collection: recipes are stored in items, and both abstract lookups forward to
    /// the typed GetExchange overloads.
    /// </summary>
    public class ItemExchangeGeneric<T> : ItemExchangeBase where T : ItemExchangeData
    {
        [AdvancedList("", true)]
        public List<T>              items = new List<T>();

        public EventDelegates2<ItemExchangeGeneric<T>, T> onExchangeItem = new EventDelegates2<ItemExchangeGeneric<T>, T>();

        public ItemExchangeGeneric() { }

        public override int exchangeCount { get { return items.Count; } }

        public override ItemExchangeData GetExchangeData(int index) { return GetExchange(index); }

        public override ItemExchangeData GetExchangeData(string exchangeId) { return GetExchange(exchangeId); }

        public T GetExchange(int index)
        {
            // An out-of-range index returns null rather than throwing.
            if (index < 0 || index >= exchangeCount)
                return null;

            return items[index];
        }

        /// <summary>
        /// A linear ordinal search. If ids repeat, the first match wins; if none matches, the
        /// result is null.
        /// </summary>
        public T GetExchange(string exchangeId)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].exchangeId.Equals(exchangeId, StringComparison.Ordinal))
                    return items[i];
            }

            return null;
        }
    }

    /// <summary>
    /// Opt-in JSON means only the JsonProperty members persist. The recipe is rebuilt after loading
    /// from exchangeId on the first read of itemExchangeData. exchangeSlots and slotIndex are not
    /// serialized and must be assigned by the owning slots object.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ItemExchangeSlot : IDataContainer, ITimerContainer, INetworkSystemLogger
    {
		/// <summary>
		/// A cache filled lazily by the itemExchangeData getter.
		/// </summary>
		private ItemExchangeData        mItemExchangeData;

		[JsonProperty]
        public string                   exchangeId = string.Empty;
		[JsonProperty]
        public string                   slotId = string.Empty;
        /// <summary>
        /// Valid from CompleteExchange until Clear. While it is valid, the recipe cannot change and
        /// the exchange cannot be replayed or cancelled.
        /// </summary>
        [JsonProperty]
        [DataObservable]
		public ItemInstanceReferer      resultItem = new ItemInstanceReferer();
		/// <summary>
		/// Instances taken from the bags in PlayExchange and parented under the slots' container
		/// until completion or cancel.
		/// </summary>
		[JsonProperty]
		public List<ItemInstanceReferer> sourceItems = new List<ItemInstanceReferer>();
		/// <summary>
		/// Only template and count records, because consumed items are removed from the bags;
		/// CancelExchange rebuilds real instances from these records.
		/// </summary>
		[JsonProperty]
		public ItemRefererList          consumeItems = new ItemRefererList();

        private List<Item>              mTempItemList = new List<Item>();

        /// <summary>
        /// Must be set before most members are used: the recipe getter, OnChangeExchangeData, Play,
        /// Complete and Cancel all dereference it.
        /// </summary>
        public ItemExchangeSlotsBase    exchangeSlots;
        public int                      slotIndex;


		[JsonProperty]
		[DataObservable]
		public Timer                    timer = new Timer();

        /// <summary>
        /// The getter resolves the recipe from exchangeId only while the cache is empty. A failed
        /// lookup logs and leaves the cache null, so the next read tries and logs again. The setter
        /// is ignored while a result or any sources are held, or when the value is unchanged.
        /// Otherwise it copies the new id (empty for null) and calls OnChangeExchangeData.
        /// </summary>
        public ItemExchangeData itemExchangeData
        {
            get
            {
                if (mItemExchangeData == null && exchangeSlots.itemExchange && !string.IsNullOrEmpty(exchangeId))
                {
                    mItemExchangeData = exchangeSlots.itemExchange.GetExchangeData(exchangeId);
                    if (mItemExchangeData == null)
                        LogMon.LogError("ItemExchangeSlot.get_itemExchangeData error : can't find exchangeId (" + exchangeId + "), ItemExchangeSlots (" + exchangeSlots.debugInfo + ") !!!");
                }
                    
                return mItemExchangeData;
            }
            set
            {
                if (resultItem.isValid)
                    return;
                if (sourceItems.Count != 0)
                    return;
                if (mItemExchangeData == value)
                    return;

                mItemExchangeData = value;
                exchangeId = (mItemExchangeData != null) ? mItemExchangeData.exchangeId : string.Empty;

                OnChangeExchangeData();
            }
        }

        /// <summary>
        /// True while the result or any held source is still loading network data.
        /// </summary>
        public bool isLoadingNetworkData
        {
            get
            {
                if (resultItem.item && resultItem.item.IsLoadingNetworkData()) return true;

                for (int i=0; i<sourceItems.Count; i++)
                    if (sourceItems[i].item && sourceItems[i].item.IsLoadingNetworkData()) return true;

                return false;
            }
        }

        [DataObservable]
        public ItemReferer  targetItem { get { return (itemExchangeData != null) ? itemExchangeData.targetItem : mEmptyItemRef; } }

        public virtual bool timerValid { get { return exchangeSlots && exchangeSlots.timerValid; } }
        public virtual void OnPlayTimer(Timer timer) { }
        public virtual void OnCompleteTimer(Timer timer) { }
        /// <summary>
        /// Only the slot's own timer can match; PlayExchange names it after the slots object.
        /// </summary>
        public Timer GetTimer(string timerName)
        {
            if (timer != null && timer.timerName.EqualsOrdinal(timerName))
                return timer;

            return null;
        }

        private DateTime mStartTimeUtc;
		[JsonProperty]
		[DataObservable]
		public DateTime startTimeUtc
		{
			get
			{
				return mStartTimeUtc;
			}
			set
			{
                // The derived local time is pushed only when the UTC value actually changed.
                if (this.CheckUpdateData("startTimeUtc", ref mStartTimeUtc, value))
                {
                    this.UpdateData("startTimeLocal", startTimeLocal);
                }
			}
		}

        [DataObservable]
        public DateTime startTimeLocal
        {
            // Stored nowhere; converted from startTimeUtc on each read.
            get { return startTimeUtc.ToLocalTime(); }
        }

        private static ItemReferer mEmptyItemRef = new ItemReferer();

        /// <summary>
        /// Every key is prefixed with the caller's key, so one log can hold several slots side by
        /// side.
        /// </summary>
        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
		{
            systemLog.AddLogValue(key + ".SlotIndex", slotIndex.ToString());
            if (targetItem.item)
                systemLog.AddLogValues(resultItem.item, key + ".TargetItem");
            if (!string.IsNullOrEmpty(slotId))
                systemLog.AddLogValue(key + ".SlotId", slotId);
            if (!string.IsNullOrEmpty(exchangeId))
                systemLog.AddLogValue(key + ".exchangeId", exchangeId);
            if (resultItem.item)
				systemLog.AddLogValues(resultItem.item, key + ".ResultItem");
		}

        public string debugInfo
        {
            get
            {
                return "ExchangeSlot (" +
                    "Slots : " + (exchangeSlots != null ? exchangeSlots.debugInfo : string.Empty) +
                    ", SlotIndex : " + slotIndex.ToString() +
                    ", SlotId : " + slotId +
                    ", ExchangeId : " + exchangeId +
                ", TargetItem" + (targetItem.item ? targetItem.item.debugInfo : string.Empty) +
                    ", ResultItem" + (resultItem.item ? resultItem.item.debugInfo : string.Empty) +
                    ")";
            }
        }

        /// <summary>
        /// A hook for subclasses; the base version allows every Play.
        /// </summary>
        protected virtual bool CheckCondition(params ItemBag[] itemBags)
        {
            return true;
        }

        /// <summary>
        /// A hook checked before any cancel work; the base version allows every cancel.
        /// </summary>
        protected virtual bool CheckCancel(ItemBag itemBag)
        {
            return true;
        }

        /// <summary>
        /// Runs after items are back in the bag but before Clear wipes the slot.
        /// </summary>
        protected virtual void OnSucceedCancel(ItemBag itemBag)
        {
        }

        /// <summary>
        /// With a recipe, the timer is reset to count down from duration to 0 at one unit per
        /// second, left inactive until PlayExchange starts it. For example, a duration of 60 starts
        /// at 60 and reaches 0 after sixty seconds. Without a recipe, the timer is zeroed and
        /// unregistered. Listeners are then notified.
        /// </summary>
        protected virtual void OnChangeExchangeData()
        {
            if (AppManager.debugMode)
                LogMon.Log("ItemExchangeSlot.OnChangeExchangeData() : Slot (" + debugInfo + ")");
            if (itemExchangeData != null)
            {
                timer.startValue = itemExchangeData.duration;
                timer.endValue = 0.0d;
                timer.valuePerSecond = -1.0d;
                timer.updatedValue = itemExchangeData.duration;
                timer.updatedUtcTime = DateTime.MinValue;
                timer.isActive = false;
            }
            else
            {
                timer.startValue = 0.0d;
                timer.endValue = 0.0d;
                timer.isActive = false;
                if (TimerManager.instance)
                    TimerManager.instance.RemoveTimer(timer);
            }
            this.UpdateData();

            exchangeSlots.onChangeSlot.Invoke(this);
        }

        /// <summary>
        /// A virtual factory; the count is copied only when an instance was actually created.
        /// </summary>
        protected virtual Item CreateResultItem()
        {
            var resultItem = ItemManager.instance.CreateInstance(targetItem.templateGuid, Guid.NewGuid());
            if (resultItem)
            {
                resultItem.itemCount = targetItem.itemCount;
            }
            return resultItem;
        }

        /// <summary>
        /// With destroy set, held items have their network data deleted. Otherwise each item must
        /// sit in this slots container; it is reset out of the container, or logged and left in
        /// place if it is elsewhere. The slot's ids, consume records and timer are wiped in both
        /// cases.
        /// </summary>
        public void Clear(bool destroy=false)
        {
            if (AppManager.debugMode)
                LogMon.Log("ItemExchangeSlot.Clear() : Slot (" + debugInfo + ")");

            // In CancelExchange the sources are emptied before Clear runs, so this assignment gets
            // past the setter's guard and unbinds the recipe.
            this.itemExchangeData = null;

            if (resultItem.item)
            {
                if (destroy)
                    resultItem.item.DeleteNetworkData(true, exchangeSlots.owner, NetworkSystemLogLevel.Error, "ItemExchangeSlot.Clear.Result", string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot");
                else if (resultItem.item.itemContainer != exchangeSlots)
                    LogMon.LogError("ItemExchangeSlot.Clear() error : ResultItem Container is not Slot (" + debugInfo + ") !!!");
                else
                    resultItem.item.ResetItemContainer(true);

                resultItem.item = null;
            }

            for (int i = 0; i < sourceItems.Count; i++)
            {
                if (!sourceItems[i].isValid)
                    continue;

                var sourceItem = sourceItems[i].item;
                if (destroy)
                    sourceItem.DeleteNetworkData(true, exchangeSlots.owner, NetworkSystemLogLevel.Debug, "ItemExchangeSlot.Clear.Source", string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot");
                else if (sourceItem.itemContainer != exchangeSlots)
                    LogMon.LogError("ItemExchangeSlot.Clear() error : SourceItem (" + sourceItem.debugInfo + ") Container is not same as Slot(" + debugInfo + ") !!!");
                else
                    sourceItem.ResetItemContainer(true);
            }

            sourceItems.Clear();
            consumeItems.Clear();

            exchangeId = string.Empty;
            slotId = string.Empty;
            timer.startValue = 0.0d;
            timer.isActive = false;
            TimerManager.instance.RemoveTimer(timer);

            this.UpdateData();
        }

        /// <summary>
        /// Creates the result in container index 0 of the slots object. It then hands each source
        /// to OnCompleteSource before detaching and deleting it, drops the consume records and
        /// stops the timer. The exchangeId stays, so the result remains tied to its recipe until
        /// Clear.
        /// </summary>
        public void CompleteExchange()
        {
            if (resultItem.item || !targetItem.isValid)
            {
                LogMon.LogError("ItemExchangeSlot.CompleteExchange() error : already resultItem exist. Slot (" + debugInfo + ") !!!");
            }
            else
            {
                if (AppManager.debugMode)
                    LogMon.Log("ItemExchangeSlot.CompleteExchange() : Slot (" + debugInfo + ")");

                resultItem.item = CreateResultItem();
                if (!resultItem.item)
                {
                    LogMon.LogError("ItemExchangeSlot.CompleteExchange() error : CreateResultItem() failed. Slot (" + debugInfo + ") !!!");
                    // When creation fails, the method returns here, leaving the sources, consume
                    // records and timer untouched.
                    return;
                }
                resultItem.item.SetItemContainer(exchangeSlots, 0);
                resultItem.item.SetupItem(true);
                if (exchangeSlots.owner && exchangeSlots.owner.useSystemLog)
                    exchangeSlots.owner.AddSystemLog(NetworkSystemLogLevel.Information, "ItemExchangeSlot.Result", string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot");
                else if(resultItem.item.useSystemLog)
                    resultItem.item.AddSystemLog(NetworkSystemLogLevel.Information, "ItemExchangeSlot.Result", string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot");
            }

            for (int i = 0; i < sourceItems.Count; i++)
            {
                var sourceRef = sourceItems[i];
                if (!sourceRef.isValid)
                {
                    LogMon.LogError("ItemExchangeSlots.CompleteExchange() error :  sourceItem is invalid, Slot (" + debugInfo + ") !!!");
                    continue;
                }

                var sourceInstance = sourceRef.item;

                // The slots object sees each source while it is still attached, before the source
                // is detached and deleted.
                exchangeSlots.OnCompleteSource(this, sourceInstance);

                sourceInstance.ResetItemContainer(true);

                sourceInstance.DeleteNetworkData(true, exchangeSlots.owner, NetworkSystemLogLevel.Information, "ItemExchangeSlot.Source", string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot");
            }

            sourceItems.Clear();
            consumeItems.Clear();

            timer.startValue = 0.0d;
            timer.isActive = false;
            TimerManager.instance.RemoveTimer(timer);

            exchangeSlots.onChangeSlot.Invoke(this);
        }

        /// <summary>
        /// Works in two phases. First it checks that every source and every recreated consumed item
        /// fits in the bag, counting how many need a new slot. Only if all of them fit, with enough
        /// empty slots, does it move anything. For example, two sources that each need a new slot
        /// and one consumed item that merges need 2, so a bag with 1 empty slot refuses and the
        /// recreated items are destroyed.
        /// </summary>
        public virtual bool CancelExchange(ItemBag itemBag)
        {
            // A completed exchange (result present) cannot be cancelled, and a null or destroyed
            // bag is rejected.
            if (resultItem.item || !itemBag)
                return false;

            if (!CheckCancel(itemBag))
                return false;

            var emptyNeedCount = 0;
            for (int i = 0; i < sourceItems.Count; i++)
            {
                var sourceRef = sourceItems[i];
                if (!sourceRef.isValid)
                {
                    LogMon.LogError("ItemExchangeSlots.CancelExchange() error : Slot (" + debugInfo + "), sourceItem is invalid !!!");
                    continue;
                }

                var sourceInstance = sourceRef.item;

                bool useNewSlot;
                if (!itemBag.CanAddItem(sourceInstance, true, true, out useNewSlot))
                    return false;

                if (useNewSlot)
                    emptyNeedCount += 1;
            }
            mTempItemList.Clear();

            for (int i = 0; i < consumeItems.Count; i++)
            {
                if (!consumeItems[i].isValid)
                {
                    LogMon.LogError("ItemExchangeSlots.CancelExchange() error : Slot (" + debugInfo + "), consumeItem is invalid !!!");
                    continue;
                }

                // Consumed items no longer exist, so fresh instances are made from the stored
                // template and count records.
                var consumeInstance = consumeItems[i].CreateItemInstance();

                bool useNewSlot;
                if (!itemBag.CanAddItem(consumeInstance, true, true, out useNewSlot))
                    return false;

                if (useNewSlot)
                    emptyNeedCount += 1;

                mTempItemList.Add(consumeInstance);
            }
            // CanAddItem judges each item alone, so the total number of new slots needed is
            // compared here against the bag's free slots.
            if (emptyNeedCount > itemBag.emptySlots)
            {
                DestroyTempItemList();
                return false;
            }

            for (int i = 0; i < sourceItems.Count; i++)
            {
                var sourceRef = sourceItems[i];
                if (!sourceRef.isValid)
                    continue;

                var sourceInstance = sourceRef.item;
                CancelToItemBag(sourceInstance, itemBag, "ExchangeItem.Cancel.Source");
            }
            // Emptied before Clear so the recipe setter's busy guard lets Clear unbind the recipe.
            sourceItems.Clear();


            for (int i = 0; i < mTempItemList.Count; i++)
            {
                var consumeInstance = mTempItemList[i];
                CancelToItemBag(consumeInstance, itemBag, "ExchangeItem.Cacnel.Consume");
            }
            mTempItemList.Clear();

            this.OnSucceedCancel(itemBag);
            this.Clear();
            // The slots are validated after this slot is cleared, then listeners are told about
            // the change.
            exchangeSlots.ValidateSlots();
            exchangeSlots.onChangeSlot.Invoke(this);

            return true;
        }

        /// <summary>
        /// Logs the move, detaches the item and adds it to the bag. If the normal add fails despite
        /// the earlier checks, the failure is logged and the item is forced into the bag.
        /// </summary>
        void CancelToItemBag(Item itemInstance, ItemBag itemBag, string logMessage)
        {
            if (exchangeSlots.owner && exchangeSlots.owner.useSystemLog)
                exchangeSlots.owner.AddSystemLog(NetworkSystemLogLevel.Information, logMessage, string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot");
            else if (itemInstance.useSystemLog)
                itemInstance.AddSystemLog(NetworkSystemLogLevel.Information, logMessage, string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot");

            itemInstance.ResetItemContainer(false);
            if (!itemBag.AddItem(itemInstance, true, null, "ExchangeSlot.Cancel"))
            {
                LogMon.LogError("ItemExchangeSlots.CancelToItemBag() error : Slot (" + debugInfo + "), Item (" + itemInstance.debugInfo + "), ItemBag(" + itemBag.debugInfo + ") - ItemBag.AddItem() failed !!!");
                itemBag.AddItemForce(itemInstance, true, null, logMessage, true);
            }
        }

        /// <summary>
        /// Removes recreated consumed items that were never placed, so they do not linger in
        /// ItemManager.
        /// </summary>
        void DestroyTempItemList()
        {
            for (int i = 0; i < mTempItemList.Count; i++)
            {
                if (mTempItemList[i])
                    ItemManager.instance.RemoveInstance(mTempItemList[i]);
            }
            mTempItemList.Clear();
        }

        /// <summary>
        /// Refuses without a recipe or while the slot holds a result or sources. With
        /// checkCondition false, nothing is taken from the bags and no sources or consume records
        /// are made; only slotId, start time and timer are set. Otherwise it moves the extracted
        /// items into the slots container and records consumed templates for a possible cancel.
        /// </summary>
        public virtual bool PlayExchange(bool checkCondition=true, params ItemBag[] itemBags)
        {
            if (itemExchangeData == null)
                return false;

            if (resultItem.isValid || sourceItems.Count != 0)
                return false;

            if (checkCondition)
            {
                if (!itemExchangeData.IsExchangable(null, itemBags))
                    return false;

                if (!CheckCondition(itemBags))
                    return false;

                mTempItemList.Clear();
                // Uses the slot's own scratch list as the target; the recipe clears and reuses
                // only its own private lists, so this list is not disturbed during the call.
                itemExchangeData.ExtractItemsInBags(mTempItemList, itemBags);

                for (int i = 0; i < mTempItemList.Count; i++)
                {
                    var sourceInstance = mTempItemList[i];

                    if (sourceInstance.owner != null && sourceInstance.owner.useSystemLog)
                        sourceInstance.owner.AddSystemLog(NetworkSystemLogLevel.Information, "ExchangeItem.Play.Source", string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot").AddLogValues(sourceInstance, "Item");
                    else if (sourceInstance.useSystemLog)
                        sourceInstance.AddSystemLog(NetworkSystemLogLevel.Information, "ExchangeItem.Play.Source", string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot");

                    sourceItems.Add(new ItemInstanceReferer(sourceInstance));

                    // The source leaves the bag for the slots container, and its transform is
                    // reparented under the slots object with an identity local transform.
                    sourceInstance.SetItemContainer(exchangeSlots, 0);

                    sourceInstance.rootTransform.SetParent(exchangeSlots.transform);
                    sourceInstance.rootTransform.localPosition = UnityEngine.Vector3.zero;
                    sourceInstance.rootTransform.localRotation = UnityEngine.Quaternion.identity;
                    sourceInstance.rootTransform.localScale = UnityEngine.Vector3.one;
                }

                // The upgrade item is recorded as consumed only when the recipe consumed it; a
                // kept upgrade item was already extracted above as a source instance.
                if (itemExchangeData.consumeUpgradeItem && itemExchangeData.upgradeItem.isValid)
                    consumeItems.AddItem(itemExchangeData.upgradeItem.templateGuid, itemExchangeData.upgradeItem.itemCount);

                for (int i = 0; i < itemExchangeData.consumeItems.Count; i++)
                    consumeItems.AddItem(itemExchangeData.consumeItems[i].templateGuid, itemExchangeData.consumeItems[i].itemCount);
            }

            // Each Play gets a new slotId, which debugInfo and the system log report.
            slotId = Guid.NewGuid().ToString();
            startTimeUtc = Clock.UtcNow;

            // Named after the slots object so that GetTimer(slotsName) finds it; the start values
            // come from OnChangeExchangeData.
            timer.timerName = exchangeSlots.slotsName;
            timer.Setup();
            timer.isActive = true;

            // Marks the slots object dirty in one of two ways, chosen by the ItemManager setting
            // useItemContainerAsSubData.
            if (!ItemManager.instance.useItemContainerAsSubData)
                exchangeSlots.MakeDirty();
            else
                exchangeSlots.MakeDirty(0f, false, string.Empty, "Container");

            this.UpdateData();
            exchangeSlots.onChangeSlot.Invoke(this);

            if (exchangeSlots.owner && exchangeSlots.owner.useSystemLog)
                exchangeSlots.owner.AddSystemLog(NetworkSystemLogLevel.Information, "ExchangeItem.Play", string.Empty, "category", "ItemExchange").AddLogValues(this, "ItemExchangeSlot");

            return true;
        }
    }
}
