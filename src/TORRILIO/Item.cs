/*
 * Defines a game item on top of the framework's base item. It adds saved status, the unknown
 * (unidentified) and blessed flags, enchant progress, drop bookkeeping, and shop and
 * in-app-purchase prices. Most setters pass the new value through CheckUpdateData, then republish
 * dependent observable values with UpdateData, fire onChangeStatus or the static onChangeEnchant,
 * and call MakeDirty. Awake, InstantiateFromCache, OnReturnToCache and OnDestroy reset this state
 * so values do not carry over between uses of one object. Enchanting runs GetEnchantRate and
 * GetEnchantCost before EnchantItem validates, charges, consumes ingredients and rolls a random
 * number. Removal goes through Trash, which moves the item into the owner's trash bag or deletes
 * its network data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.FX;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.IAP;
using NorneFen.UI;
using Newtonsoft.Json;
using TORRILIO;

using UnityEngine;
using Network = NorneFen.Network;
using Enum = System.Enum;
using Math = System.Math;
using Random = UnityEngine.Random;

namespace TORRILIO
{
    /// <summary>
    /// Acts as its own currency scaler, with a neutral scale of 1 and delta of 0 unless a subclass
    /// overrides them. Also acts as an IAP observer for every price entry that carries a product
    /// id.
    /// </summary>
    public class Item : NorneFen.GDK.Item, ICurrencyScaler, IIAPProductObserver
    {
        /// <summary>
        /// Each value is cast to byte in the NetworkData attribute on its property, so every value
        /// must fit in a byte.
        /// </summary>
        public enum NetworkData
        {
            // NorneFen.DataObservable Unity ambiguous 한 코드를 피하기 위해 NetworkData Enum 숫자는 연속적이지 않음.
            // 새로운 NetworkData 변수 추가 시 끝 Index 를 사용할 것.
            ItemStatus = 51,
            IsUnknown = 52,
            EnchantLevel = 53,
            AddEnchantRate = 54,
            EnchantFailureCount = 55,
            TotalEnchantFailureCount = 56,
            TrashedTime = 57,
            Blessed = 58,
            RecoveryCount = 59,
            EnchantCount = 60,
        }
        /// <summary>
        /// isUnfixable requires recoveryCount to be below this value, and each successful unfix
        /// adds one to recoveryCount. With the value 1, a fixed item can therefore be unfixed only
        /// once in its life.
        /// </summary>
        public const int MAX_RECOVERY_COUNT = 1;
        
        [JsonProperty]
        public bool dropAsUnknown = true;

        //-------------------------------------------------------------------------------
        // Fields
        // Events
        public EventDelegates2<Item, ItemStatus> onChangeStatus  = new EventDelegates2<Item, ItemStatus>();
        // Inspector
        [SerializeField]
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        ItemUse _itemUse = new ItemUse();

        //-------------------------------------------------------------------------------
        // Fields
        // Saved data
        ItemStatus mItemStatus = new ItemStatus();
        /// <summary>
        /// DateTime.MinValue marks "never trashed". Both cache paths and OnDestroy put it back to
        /// this value.
        /// </summary>
        DateTime mTrashedTime = DateTime.MinValue;
        /// <summary>
        /// Backing field for isUnknown. InstantiateFromCache writes it directly, so that reset
        /// fires no notifications.
        /// </summary>
        bool mIsUnknown = false;
        [SerializeField]
        bool mIsBlessed = false;
        public bool occupiesInventorySlot = true;
        [JsonProperty]
        public bool ignoreAutoSell = false;

        // Inspector
        [Preview]
        public Sprite _smallIconSprite;
        [Preview]
        public Sprite unknownIcon;
        public int minShopLevel = 0;

        //-------------------------------------------------------------------------------
        // Fields
        // Saved data
        [DataObservable]
        [JsonProperty]
        public ItemGrade itemGrade = ItemGrade.C;
        [DataObservable]
        [JsonProperty]
        public ItemShop shopType = ItemShop.Etc;

        // Memory Cache
        [Localization]
        public string itemCategory = string.Empty;
        /// <summary>
        /// The five drop fields are NonSerialized and only held in memory. AddSystemLogValue writes
        /// each of them only when it is positive, and InstantiateFromCache zeroes them.
        /// </summary>
        [NonSerialized]
        public float baseDropRate = 0f;
        [NonSerialized]
        public float resultDropRate = 0f;
        [NonSerialized]
        public float randomDropValue = 0f;
        [NonSerialized]
        public int baseDropCount = 0;
        [NonSerialized]
        public int resultDropCount = 0;
        [DataObservable]
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public Currency identifyPrice = new Currency();
        /// <summary>
        /// The first entry is what the price property returns. SetupItemPrice makes this item the
        /// only currency scaler of every entry, and ValidateItem points each entry's parentItem
        /// back at this item.
        /// </summary>
        [AdvancedList("", true)]
        public List<ItemPrice> priceList = new List<ItemPrice>();
        [DataObservable]
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public Currency sellPrice = new Currency();
        [DialogType]
        public string helpDialog = string.Empty;
        public int helpTabIndex = 0;
        public AudioClip audioDrop;

        //-------------------------------------------------------------------------------
        // Fields
        // Saved data
        public Guid dropperTemplateId = Guid.Empty; // 아이템을 드랍한 몬스터의 템플릿 ID
        /// <summary>
        /// CopyFrom copies both dropper ids, AddSystemLogValue logs each one when it is not
        /// Guid.Empty, and InstantiateFromCache clears both of them and splitFrom.
        /// </summary>
        public Guid dropperInstanceId = Guid.Empty; // 아이템을 드랍한 몬스터의 인스턴스 ID
        public Guid splitFrom = Guid.Empty; // 드랍한 아이템중에 분할된 아이템인 경우, 원본 아이템의 ID

        // Inspector
        public float disappearTime = 5f; // 바닥에 떨어진 뒤 사라지는 시간 (초)
        /// <summary>
        /// Any negative value means "not lying on the ground". Assigning it through droppedTime
        /// starts or stops the ProcessDisappear coroutine.
        /// </summary>
        float mDroppedTime = -1f;
        /// <summary>
        /// The raw pickup flag. The canPickup getter also requires the item to have no owner.
        /// </summary>
        bool mCanPickup = false;
        [SoundType]
        public string soundTypeDrop = "ItemDrop";

        public float dropRateOnDead = 0.5f; // 몬스터가 죽었을때 드랍될 수 있는 확률
        public float dropRadius = 3f; // 아이템의 드랍되는 범위

        // Memory Cache
        public float hotTimeDropRateScale = 1f;
        public float hotTimeDropCountScale = 1f;

        //-------------------------------------------------------------------------------
        // Fields
        // Saved data
        [SerializeField]
        int mRecoveryCount = 0;
        /// <summary>
        /// Enchant counters are saved through their NetworkData properties. The setters republish
        /// dependent observables, so code outside the cache resets should assign them through the
        /// properties.
        /// </summary>
        int mEnchantLevel = 0;
        float mAddEnchantRate = 0f;
        int mEnchantFailureCount = 0;
        int mTotalEnchantFailureCount = 0;
        int mEnchantCount = 0;

        // Inspector
        [JsonProperty]
        [SerializeField]
        ItemEnchantIngredients ingredients = new ItemEnchantIngredients();
        [ItemEnchantType]
        [DataObservable]
        public string enchantType = string.Empty;
        /// <summary>
        /// Fixing needs both conditions: an enchant number at or above this value and at least one
        /// failure since the last success. For example, with 7, a failed attempt at +7 leaves the
        /// item fixed.
        /// </summary>
        [JsonProperty]
        public int minFixedEnchantNumber = 7;
        /// <summary>
        /// A failed attempt whose pre-attempt enchant number is at or above this value trashes the
        /// item with status EnchantFailed. It is checked before the fixed threshold when the log
        /// key is chosen.
        /// </summary>
        [JsonProperty]
        public int minDestructiveEnchantNumber = 10;
        /// <summary>
        /// With the default 0, isEnchantable and isUnfixable are always false, because enchantLevel
        /// is never below 0 here. Awake links enchantFactor to the factor container only when this
        /// is positive.
        /// </summary>
        [JsonProperty]
        [DataObservable]
        public int maxEnchantLevel = 0;
        /// <summary>
        /// A positive value switches the item to count mode. enchantNumber then reports
        /// enchantCount instead of enchantLevel, every attempt uses up one count, and reaching this
        /// count fixes the item.
        /// </summary>
        [JsonProperty]
        [DataObservable]
        public int maxEnchantCount = 0;
        /// <summary>
        /// Indexed by enchantNumber, with the index clamped into range. See enchantCost.
        /// </summary>
        [JsonProperty]
        public List<Currency> enchantCosts = new List<Currency>();

        // Inspector
        public List<ItemEnchantFactor> enchantFactors = new List<ItemEnchantFactor>();
        /// <summary>
        /// The live factor set. Awake attaches it to itemFactorContainer, and OnChangeEnchantNumber
        /// overwrites its values from the enchantFactors entry for the current enchant number.
        /// </summary>
        [DataObservable]
        public ItemEnchantFactor enchantFactor = new ItemEnchantFactor();

        // Inspector
        [EditorButton("TestAddToSelfInventory")]
        public bool testAddToSelfInventory = false;
        /// <summary>
        /// Stack size that TestAddToSelfInventory gives the instance it creates.
        /// </summary>
        public int testAddCount = 1;

        //-------------------------------------------------------------------------------
        // Properties

        #region ICurrencyScaler Inheritance

        public virtual float currencyCountScale
        {
            get { return 1f; }
        }
        public virtual float currencyCountDelta
        {
            get { return 0f; }
        }

        #endregion

        /// <summary>
        /// When a template exists, its _itemUse is returned, so every instance of that template
        /// shares one use definition. This object's own _itemUse is used only when there is no
        /// template.
        /// </summary>
        public override IItemUse itemUse
        {
            get
            {
                if (template)
                    return template._itemUse;
                return _itemUse;
            }
        }

        public ItemBag itemBag
        {
            get { return itemContainer as ItemBag; }
        }
        [DataObservable]
        public virtual ItemType itemType
        {
            get { return ItemType.Common; }
        }

        /// <summary>
        /// A maxStackCount of 0 is reported as -1, and any other value is passed through. For
        /// example, 0 gives -1 and 99 gives 99.
        /// </summary>
        public virtual int maxBuyCount
        {
            get { return maxStackCount == 0 ? -1 : maxStackCount; }
        }

        [NetworkData((byte)NetworkData.ItemStatus)]
        public ItemStatus itemStatus
        {
            get { return mItemStatus; }
            set
            {
                // The old status is taken before CheckUpdateData overwrites the field through ref,
                // so onChangeStatus listeners receive the previous value. Listeners and MakeDirty
                // run only when CheckUpdateData reports an update.
                ItemStatus oldValue = mItemStatus;
                if (this.CheckUpdateData(null, ref mItemStatus, value))
                {
                    onChangeStatus.Invoke(this, oldValue);
                    this.MakeDirty();
                }
            }
        }

        [NetworkData((byte)NetworkData.TrashedTime)]
        public DateTime trashedTime
        {
            get { return mTrashedTime; }
            set
            {
                if (this.CheckUpdateData(null, ref mTrashedTime, value))
                    this.MakeDirty();
            }
        }

        [DataObservable]
        [NetworkData((byte)NetworkData.IsUnknown)]
        public virtual bool isUnknown
        {
            get { return mIsUnknown; }
            set
            {
                // iconSprite and overlayIcon are republished because overlayIcon depends on this
                // flag. The static onChangeEnchant fires too, since isEnchantable and isUnfixable
                // are false while the item is unknown.
                if (this.CheckUpdateData("isUnknown", ref mIsUnknown, value))
                {
                    this.UpdateData("iconSprite", iconSprite);
                    this.UpdateData("overlayIcon", overlayIcon);
                    OnChangeUnknown();
                    onChangeEnchant.Invoke(this);
                    this.MakeDirty();
                }
            }
        }

        [DataObservable]
        [NetworkData((byte)NetworkData.Blessed)]
        public bool isBlessed
        {
            get { return mIsBlessed; }
            set
            {
                if (this.CheckUpdateData("isBlessed", ref mIsBlessed, value))
                    this.MakeDirty();
            }
        }

        [DataObservable]
        public string gradeName
        {
            get
            {
                // Falls back to white when no ItemManager exists. The result is a rich-text color
                // tag around the localized grade name.
                string color = (ItemManager.instance) ? ItemManager.instance.GetGradeColorString(itemGrade) : ColorUtility.ToHtmlStringRGB(Color.white);
                string gradeName = LocalizationManager.instance.Get("Item/Grade/" + itemGrade);
                return "<color=#" + color + ">" + gradeName + "</color>";
            }
        }

        [DataObservable]
        public override string displayName
        {
            get
            {
                // Uses ItemManager's formatting when the manager exists, and the base name
                // otherwise.
                if (ItemManager.instance)
                    return ItemManager.instance.GetItemDisplayname(this);
                return base.displayName;
            }
        }

        // Event Delegates
        public static EventDelegates1<Item> onChangeEnchant = new EventDelegates1<Item>();

        /// <summary>
        /// Static scratch list shared by all items. EnchantItem clears it before filling it and
        /// again after GetEnchantRate, so nothing stays referenced between calls.
        /// </summary>
        private static List<Item> mTempIngredients = new List<Item>();
        /// <summary>
        /// Static and shared by all items. GetEnchantCost fills and returns this same object, so
        /// each call overwrites the result of the previous one.
        /// </summary>
        private static Currency mTempEnchantPrice = new Currency();

        public bool isPkBonusItem { get; set; }

        [DataObservable]
        public Sprite smallIconSprite
        {
            get
            {
                if (_smallIconSprite)
                    return _smallIconSprite;
                return iconSprite;
            }
        }

        [DataObservable]
        public Sprite itemGradeSprite
        {
            get
            {
                if (ItemManager.instance)
                    return ItemManager.instance.GetGradeSprite(itemGrade);
                return null;
            }
        }

        [DataObservable]
        public ItemPrice price
        {
            // Returns null when priceList is empty.
            get { return this.priceList.Count > 0 ? this.priceList[0] : null; }
        }

        /// <summary>
        /// Deserialization goes through this property. It copies incoming values into the existing
        /// ItemPrice objects one by one instead of replacing the list, so each entry keeps its
        /// identity. For example, with 3 existing entries and 2 incoming ones, only the first two
        /// are updated, and extra incoming entries are dropped. A count mismatch is only logged.
        /// </summary>
        [JsonProperty(PropertyName = "priceList", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<ItemPrice> _priceList
        {
            get { return priceList; }
            set
            {
                if (value.Count != priceList.Count)
                {
                    LogMon.LogError("Item.set_priceList error : OldCount (" + priceList.Count + "), NewCount (" + value.Count + ") !!!");
                }
                for (int i = 0; i < priceList.Count && i < value.Count; ++i)
                {
                    JsonDotNetHelper.CopyWithJson(value[i], priceList[i]);
                }
            }
        }

        //-------------------------------------------------------------------------------
        // Properties
        // Saved data

        public ItemActor actor
        {
            // null when the base actor is not an ItemActor.
            get { return base.actor as ItemActor; }
        }
        public new Item template
        {
            // Hides the base template and returns null when that template is not a TORRILIO Item.
            get { return base.template as Item; }
        }
        public new Character owner
        {
            get { return base.owner as Character; }
        }

        //-------------------------------------------------------------------------------
        // Properties
        // Saved data
        [DataObservable]
        public new ItemFactorContainer itemFactorContainer
        {
            get { return base.itemFactorContainer as ItemFactorContainer; }
        }

        //-------------------------------------------------------------------------------
        // Properties
        // Memory Cache
        public virtual bool isBetterThanEquipped
        {
            get { return false; }
        }
        public virtual bool isWorseThanEquipped
        {
            get { return false; }
        }

        public virtual List<ItemDrop> itemDropList
        {
            get { return null; }
        }

        [DataObservable]
        public virtual EquipSlot itemEquipSlot
        {
            get { return EquipSlot.None; }
        }
        public float droppedTime
        {
            get { return mDroppedTime; }
            set
            {
                if (this.CheckUpdateData(null, ref mDroppedTime, value))
                {
                    // Zero or any positive time starts ProcessDisappear by name, and a negative
                    // value stops it. Both happen only when the stored value actually changes.
                    if (droppedTime < 0)
                        StopCoroutine("ProcessDisappear");
                    else
                        StartCoroutine("ProcessDisappear");
                }
            }
        }
        [DataObservable]
        public virtual bool canPickup
        {
            // Always false while the item has an owner, whatever the stored flag says.
            get { return mCanPickup && !owner; }
            set
            {
                // The comparison uses the raw flag, but the value published is the computed one,
                // which also takes ownership into account.
                if (mCanPickup == value)
                    return;

                mCanPickup = value;
                this.UpdateData("canPickup", canPickup);
            }
        }

        public virtual bool isSplittable
        {
            get { return false; }
        }
        public Guid sceneId
        {
            // Reads and writes go straight to the actor, so actor must be present. The setter
            // skips the write when the value is unchanged.
            get { return actor.sceneId; }
            set
            {
                if (sceneId == value)
                    return;

                actor.sceneId = value;
            }
        }

        public Sprite displayIcon
        {
            get
            {
                // unknownIcon is used only when the item is unknown and the sprite is assigned.
                // Otherwise the normal icon is returned.
                if (isUnknown && unknownIcon)
                    return unknownIcon;
                return iconSprite;
            }
        }

        [DataObservable]
        public virtual Sprite overlayIcon
        {
            get
            {
                // Dereferences ItemManager.instance without a check, so reading this while the
                // item is unknown requires the manager.
                if (isUnknown)
                    return ItemManager.instance.unknownOverlay;
                return null;
            }
        }

        [DataObservable]
        public virtual string factorString
        {
            get
            {
                var factors = displayTotalFactors;
                // Returns an empty string when there are no factors to describe.
                return factors != null ? FactorManager.GetDescription(factors) : string.Empty;
            }
        }

        [DataObservable]
        public virtual string optionString
        {
            get { return string.Empty; }
        }

        public virtual IValueContainerEnum<Factor> displayTotalFactors
        {
            get
            {
                // A template, recognized by an empty instanceId, shows the first enchantFactors
                // entry when there are enchant levels. A live instance shows its own factor
                // container.
                if (instanceId == Guid.Empty && enchantFactors.Count > 0)
                    return enchantFactors[0];
                else
                    return itemFactorContainer;
            }
        }
        public virtual IValueContainerEnum<Factor> displayOptionFactors
        {
            get { return null; }
        }

        [DataObservable]
        public virtual bool isGold
        {
            get { return false; }
        }
        [DataObservable]
        public virtual bool isCC
        {
            get { return false; }
        }
        [DataObservable]
        public virtual bool isEnchantScroll
        {
            get { return false; }
        }

        public override string debugInfo
        {
            get
            {
                string optionString = this.optionString;
                // Each section is appended only when it differs from the default: a non-Normal
                // status, a positive enchant number, a non-empty option string, or a container.
                return base.debugInfo
                        + ((itemStatus != ItemStatus.Normal) ? ", Status : " : string.Empty) + ((itemStatus != ItemStatus.Normal) ? itemStatus.ToString() : string.Empty)
                        + ((enchantNumber > 0) ? ", Enchant : " : string.Empty) + (enchantNumber > 0 ? enchantNumber.ToString() : string.Empty)
                        + ((!string.IsNullOrEmpty(optionString)) ? ", Option : " : string.Empty) + ((!string.IsNullOrEmpty(optionString)) ? optionString : string.Empty)
                        + ((itemContainer != null) ? ", Container : " : string.Empty) + ((itemContainer != null) ? itemContainer.subDataName : string.Empty);
            }
        }

        //-------------------------------------------------------------------------------
        // Methods (Virtual, Event)
        protected virtual void OnChangeUnknown()
        {
        }

        //-------------------------------------------------------------------------------
        protected override void OnChangeOwner(ITemplateInstanceBase oldOwner)
        {
            // Losing the owner stops ProcessDisappear. The coroutine is started again only through
            // the droppedTime setter.
            base.OnChangeOwner(oldOwner);
            if (owner == null)
            {
                StopCoroutine("ProcessDisappear");
            }
        }

        //-------------------------------------------------------------------------------
        protected override void Awake()
        {
            base.Awake();
            // Binds the ingredient info to this item, which must happen before enchant-rate
            // queries.
            ingredientInfo.Setup(this);
            // Goes through the setter, but if the field already holds -1 nothing changes and no
            // coroutine is touched.
            droppedTime = -1f;
            // Subscribes OnChangeScene so a scene change that leaves the actor undropped clears
            // droppedTime.
            actor.onChangeScene.Add(new System.Action<ISceneObject, NorneFen.GDK.Scene>(OnChangeScene));
            actor.actorType = ActorType.Item;
            // The enchant factor is linked into the container only for items that have enchant
            // levels. Without this link, OnChangeEnchantNumber would change values that nothing
            // reads.
            if (maxEnchantLevel > 0 && itemFactorContainer)
            {
                enchantFactor.AffectsTo(itemFactorContainer);
            }
            // Applies the factor set for the current enchant number right away, since a loaded
            // level does not pass through the enchantLevel setter here.
            OnChangeEnchantNumber();
            SetupItemPrice();
        }

        //-------------------------------------------------------------------------------
        protected override void OnDestroy()
        {
            if (actor)
            {
                // Unsubscribes the scene handler added in Awake, but only when the actor still
                // exists.
                actor.onChangeScene.Remove(new System.Action<ISceneObject, NorneFen.GDK.Scene>(OnChangeScene));
            }
            mItemStatus = ItemStatus.Normal;
            mTrashedTime = DateTime.MinValue;
            // These three go through their setters, so they can stop the coroutine and fire
            // enchant notifications during destruction.
            droppedTime = -1f;
            enchantLevel = 0;
            enchantCount = 0;
            base.OnDestroy();
        }

        /// <summary>
        /// Most fields are reset directly, without notifications or MakeDirty. enchantLevel and
        /// enchantCount go through their setters, and OnChangeEnchantNumber runs at the end so the
        /// level-0 factors are applied even when both values were already 0.
        /// </summary>
        protected override void InstantiateFromCache()
        {
            base.InstantiateFromCache();
            mItemStatus = ItemStatus.Normal;
            mTrashedTime = DateTime.MinValue;
            mIsUnknown = false;
            mIsBlessed = false;
            mRecoveryCount = 0;
            mAddEnchantRate = 0f;
            mEnchantFailureCount = 0;
            mTotalEnchantFailureCount = 0;
            enchantLevel = 0;
            enchantCount = 0;
            isPkBonusItem = false;
            droppedTime = -1f;
            dropperTemplateId = Guid.Empty;
            dropperInstanceId = Guid.Empty;
            splitFrom = Guid.Empty;
            baseDropRate = 0f;
            resultDropRate = 0f;
            randomDropValue = 0f;
            baseDropCount = 0;
            resultDropCount = 0;
            OnChangeEnchantNumber();
        }
        public override void OnCreatedInstance()
        {
            base.OnCreatedInstance();
            ingredientInfo.Setup(this);
        }

        protected override void OnReturnToCache()
        {
            // The last-enchant results and the per-instance onChangeStatus listeners are cleared
            // so they do not reach the next user of this object. The static onChangeEnchant is not
            // touched.
            lastEnchantedOptionFactor = Factor.None;
            lastEnchantedOptionValue = 0f;
            base.OnReturnToCache();
            onChangeStatus.Clear();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // A loaded equipped item refreshes its owner's actor materials, with every link in the
            // chain checked first.
            if (isEquipped && owner && owner.actor && owner.actor.actorRes)
            {
                owner.actor.actorRes.UpdateMaterials();
            }
        }

        //-------------------------------------------------------------------------------
        // Methods
        public override void CopyFrom(NorneFen.GDK.Item sourceItem)
        {
            base.CopyFrom(sourceItem);

            // sourceItem must be a TORRILIO Item. A different type gives null here, and the next
            // line dereferences it.
            Item source = sourceItem as Item;

            // Copies only the unknown flag, the enchant counters and the dropper ids, through
            // their setters so notifications fire. Status, blessing and recovery count are left
            // unchanged.
            isUnknown = source.isUnknown;
            enchantLevel = source.enchantLevel;
            enchantCount = source.enchantCount;
            addEnchantRate = source.addEnchantRate;
            enchantFailureCount = source.enchantFailureCount;
            totalEnchantFailureCount = source.totalEnchantFailureCount;
            dropperInstanceId = source.dropperInstanceId;
            dropperTemplateId = source.dropperTemplateId;

            // Factor values are copied only when both items have a factor container.
            if (itemFactorContainer && source.itemFactorContainer)
            {
                itemFactorContainer.ApplyValues(source.itemFactorContainer);
            }
        }

        public override void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            base.AddSystemLogValue(systemLog, key);

            // The two flags are joined without a separator. For example, an unknown, blessed item
            // logs "UnknownBlessed", and an item with neither flag logs an empty string.
            systemLog.AddLogValue(key + ".Flags", (isUnknown ? "Unknown" : string.Empty) + (isBlessed ? "Blessed" : string.Empty));
            if (itemStatus != ItemStatus.Normal) systemLog.AddLogValue(key + ".Status", itemStatus.ToString());

            // A fixed item gets an "(F)" suffix. For example, a fixed +7 logs "7(F)".
            if (enchantLevel > 0) systemLog.AddLogValue(key + ".EnchantLevel", enchantLevel + (isFixedEnchant ? "(F)" : string.Empty));
            if (maxEnchantCount > 0 && enchantCount > 0) systemLog.AddLogValue(key + ".EnchantCount", enchantCount + (isFixedEnchant ? "(F)" : string.Empty));

            // Options are serialized to JSON only when a subclass provides displayOptionFactors,
            // and an empty result is not logged.
            string options = (displayOptionFactors != null) ? JsonDotNetHelper.ToJson(displayOptionFactors) : null;
            if (!string.IsNullOrEmpty(options)) systemLog.AddLogValue(key + ".Options", options);

            if (dropperTemplateId != Guid.Empty) systemLog.AddLogValue(key + ".DropperTemplateId", dropperTemplateId.ToString());
            if (dropperInstanceId != Guid.Empty) systemLog.AddLogValue(key + ".DropperInstanceId", dropperInstanceId.ToString());
            if (baseDropRate > 0f) systemLog.AddLogValue(key + ".BaseDropRate", baseDropRate.ToString());
            if (resultDropRate > 0f) systemLog.AddLogValue(key + ".ResultDropRate", resultDropRate.ToString());
            if (randomDropValue > 0f) systemLog.AddLogValue(key + ".RandomDropValue", randomDropValue.ToString());
            if (baseDropCount > 0) systemLog.AddLogValue(key + ".BaseDropCount", baseDropCount.ToString());
            if (resultDropCount > 0) systemLog.AddLogValue(key + ".ResultDropCount ", resultDropCount.ToString());
        }
        public virtual void SetupItemPrice()
        {
            // Clears each price's scaler list and adds only this item, so the price's currency
            // amounts use this item's scale and delta.
            for (int i = 0; i < priceList.Count; ++i)
            {
                ItemPrice itemPrice = priceList[i];
                itemPrice.currencyScalerList.Clear();
                itemPrice.currencyScalerList.Add(this);
            }
        }

        /// <summary>
        /// After disappearTime seconds, the item's network data is deleted only if the item is
        /// still unowned and still in a scene. Otherwise the coroutine just ends.
        /// </summary>
        IEnumerator ProcessDisappear()
        {
            yield return new WaitForSeconds(disappearTime);
            if (owner == null && actor.sceneId != Guid.Empty)
            {
                this.DeleteNetworkData(true, D.selfCharacter, NetworkSystemLogLevel.Information, "Disappear", string.Empty, "Item", debugInfo);
            }
        }

        protected override void OnChangeItemCount(int delta)
        {
            base.OnChangeItemCount(delta);
        }

        protected override void OnStackedToOther(NorneFen.GDK.Item other, int delta)
        {
            base.OnStackedToOther(other, delta);

            // The item is marked Stacked when the moved amount covers its whole count. For
            // example, a count of 3 with a delta of 3 gives 0 and Stacked, while a delta of 2
            // leaves the status unchanged.
            if (itemCount - delta <= 0)
                itemStatus = ItemStatus.Stacked;
        }

        public override bool IsSame(NorneFen.GDK.Item other)
        {
            if (!base.IsSame(other))
                return false;

            Item otherItem = other as Item;
            
            // An identified item and an unknown item never count as the same.
            if (isUnknown != otherItem.isUnknown)
                return false;

            // 강화 아이템인 경우 비교하지 않음.
            // UI 에서는 강화가 같은 아이템들을 합쳐서 보여줌.
            if (enchantNumber != 0 || otherItem.enchantNumber != 0)
                return false;

            return true;
        }

        /// <summary>
        /// When the status is not Normal, the data is deleted with a Debug log and the base error
        /// handling is skipped entirely.
        /// </summary>
        protected override void OnErrorItem(ITemplateInstanceBase owner)
        {
            // 이미 파괴된 아이템인 경우에는 로드 에러를 하지 않음.
            if (itemStatus != ItemStatus.Normal)
            {
                this.DeleteNetworkData(true, D.selfCharacter, NetworkSystemLogLevel.Debug, "ErrorItem.Delete", string.Empty);
                return;
            }
            base.OnErrorItem(owner);
        }
        public override void OnPreSend(RequestPacket request)
        {
            base.OnPreSend(request);
            // Only a Normal item without a container is logged, because trashed, sold or consumed
            // items are expected to have left their container.
            if (itemContainer == null && itemStatus == ItemStatus.Normal)
            {
                LogMon.LogWarning("Item.OnPreSend() warning : item (" + debugInfo + "), itemContainer is null !!!");
            }
        }

        void OnChangeScene(ISceneObject sceneObject, NorneFen.GDK.Scene oldScene)
        {
            Actor actor = sceneObject as Actor;
            // Clearing droppedTime here stops the disappear timer when the actor changes scene
            // without being in the dropped state.
            if (actor && !actor.isDropped)
            {
                droppedTime = -1f;
            }
        }
        public virtual DialogBase OpenItemDetail()
        {
            return UIDlgItemDetail.OpenDialog(this);
        }
        /// <summary>
        /// newItem is always this item, since identification changes the flag in place. It returns
        /// false only when the item is already identified, has no owner, or cannot be paid for.
        /// </summary>
        public virtual bool IdentifyItem(out Item newItem)
        {
            newItem = this;

            if (!isUnknown || !owner)
                return false;

            // The price is charged per unit in the stack. For example, a stack of 5 must afford
            // five times identifyPrice.
            if (identifyPrice.isValid && !Currency.HasEnough(owner, identifyPrice, itemCount))
            {
                CurrencyManager.instance.PlayNotEnoughCurrency(identifyPrice);
                return false;
            }
            // isUnknown is cleared when the price is invalid, which means free, or when the
            // decrease succeeds. The method still returns true after a failed decrease.
            if (
                !identifyPrice.isValid
                || Currency.DecreaseCurrency(D.selfCharacter, identifyPrice, itemCount)
            )
            {
                isUnknown = false;
            }

            return true;
        }

        /// <summary>
        /// A sellCount of 0 means the whole stack. For example, with a stack of 5, sellCount 0
        /// becomes 5 and the item is trashed as Sold, while sellCount 2 leaves 3.
        /// </summary>
        public bool SellItem(int sellCount = 0)
        {
            if (!owner || !owner.itemInventory)
                return false;

            if (sellCount == 0)
                sellCount = itemCount;

            // Negative counts, and counts above the stack, are rejected before any currency moves.
            if (sellCount < 0 || sellCount > itemCount)
            {
                LogMon.LogError("Item.SellItem() error : item(" + debugInfo + ") invalid sellCount(" + sellCount + ") !!!");
                return false;
            }

            // Increase Currency
            if (!Currency.IncreaseCurrency(owner, sellPrice, sellCount, "SellItem", string.Empty, "Item", debugInfo))
            {
                UIManager.instance.AddPopupMessage("Popup/Message/SellItem/ErrorNoSlot");
                return false;
            }

            // Trash Item
            if (sellCount == itemCount)
            {
                Trash(owner, ItemStatus.Sold, NetworkSystemLogLevel.Information, "SellItem", string.Empty);
            }
            else
            {
                // The partial-sale log goes through the owner when the owner logs, and through the
                // item otherwise.
                if (owner && owner.useSystemLog)
                {
                    owner.AddSystemLog(NetworkSystemLogLevel.Information, "SellItem.Count", string.Empty, "OldCount", itemCount.ToString(), "SellCount", sellCount.ToString()).AddLogValues(this, "Item");
                }
                else if (useSystemLog)
                {
                    this.AddSystemLog(NetworkSystemLogLevel.Information, "SellItem.Count", string.Empty, "OldCount", itemCount.ToString(), "SellCount", sellCount.ToString());
                }
                itemCount -= sellCount;
            }
            return true;
        }

        public override void OnPostReceive(ResponsePacket response)
        {
            base.OnPostReceive(response);

            // Marking the container dirty makes linked affectors, such as the enchant factor, be
            // recomputed from the data just received.
            if (itemFactorContainer && itemFactorContainer.affectors.Count > 0)
                itemFactorContainer.dirty = true;

            // An item that arrives with a non-Normal status but sits in an ordinary bag is moved
            // to the trash with an Error-level log.
            if (itemBag && !itemBag.isTrashBag && itemStatus != ItemStatus.Normal)
            {
                Trash(owner, itemStatus, NetworkSystemLogLevel.Error, "Item.PostReceive.Error", string.Empty, "ItemStatus", itemStatus.ToString());
            }
        }

        /// <summary>
        /// The parameter named itemStatus hides the property, hence the this. prefix. Sets the
        /// status first, then tries the character's trash bag, which requires character to be
        /// non-null. Returns the shared dummy log unless a real log entry was written.
        /// </summary>
        public NetworkSystemLog Trash(Character character, ItemStatus itemStatus, NetworkSystemLogLevel logLevel, string shortMessage, string fullMessage = "", params string[] logValues)
        {
            this.itemStatus = itemStatus;
            NetworkSystemLog log = TemplateInstanceExtension.dummyLog;
            if (character.trashBag)
            {
                // If adding to the trash bag fails, the data is deleted with an Information log
                // whatever logLevel was requested.
                if (!character.trashBag.AddItem(this))
                {
                    LogMon.LogError("Item.Trash() error : ItemBag.AddItem() failed Item (" + debugInfo + "), ItemStatus(" + itemStatus + ") !!!");
                    this.DeleteNetworkData(true, character, NetworkSystemLogLevel.Information, shortMessage + ".Delete", string.Empty, logValues);
                }
                else
                {
                    if (owner && owner.useSystemLog)
                    {
                        log = owner.AddSystemLog(logLevel, shortMessage + ".Trash", fullMessage, logValues).AddLogValues(this, "Item");
                    }
                    else if (useSystemLog)
                    {
                        log = this.AddSystemLog(logLevel, shortMessage + ".Trash", fullMessage, logValues);
                    }
                }
            }
            else
            {
                // A character without a trash bag deletes the item's data outright.
                this.DeleteNetworkData(true, character, logLevel, shortMessage + ".Delete", fullMessage, logValues);
            }
            return log;
        }

        #region Enchant
        [DataObservable]
        [NetworkData((byte)NetworkData.RecoveryCount)]
        public int recoveryCount
        {
            get { return mRecoveryCount; }
            set
            {
                // Raised only by a successful unfix in EnchantItem, and compared with
                // MAX_RECOVERY_COUNT in isUnfixable.
                if (this.CheckUpdateData("recoveryCount", ref mRecoveryCount, value))
                    this.MakeDirty();
            }
        }
        [DataObservable]
        [NetworkData((byte)NetworkData.EnchantLevel)]
        public int enchantLevel
        {
            get { return mEnchantLevel; }
            set
            {
                // Republishes every observable derived from the level, then reapplies factors and
                // fires the static enchant event.
                if (this.CheckUpdateData("enchantLevel", ref mEnchantLevel, value))
                {
                    this.UpdateData("isEnchantable", isEnchantable);
                    this.UpdateData("displayName", displayName);
                    this.UpdateData("displayEnchant", displayEnchant);
                    this.UpdateData("isFixedEnchant", isFixedEnchant);

                    OnChangeEnchantNumber();
                    onChangeEnchant.Invoke(this);

                    this.MakeDirty();
                }
            }
        }
        [DataObservable]
        public string displayEnchant
        {
            // Always based on enchantLevel, even in count mode. For example, level 3 shows "+3",
            // and level 0 shows nothing.
            get { return enchantLevel != 0 ? "+" + enchantLevel : string.Empty; }
        }
        [DataObservable]
        public int leftEnchantCount
        {
            // For example, a maximum of 10 with 3 attempts used gives 7. Items not in count mode
            // always report 0.
            get { return maxEnchantCount == 0 ? 0 : (maxEnchantCount - enchantCount); }
        }
        public string displayNextEnchant
        {
            get
            {
                // The local variable hides the property. A fixed item shows its current number,
                // and any other item shows the next one. For example, in count mode with a maximum
                // of 10 and 3 attempts used, the result is "4/10". In level mode at +6, it is
                // "+7".
                int enchantLevel = enchantNumber + (isFixedEnchant ? 0 : 1);
                if (maxEnchantCount > 0)
                    return enchantLevel + "/" + maxEnchantCount;
                return enchantLevel != 0 ? "+" + enchantLevel : string.Empty;
            }
        }
        [NetworkData((byte)NetworkData.AddEnchantRate)]
        [DataObservable]
        public float addEnchantRate
        {
            get { return mAddEnchantRate; }
            set
            {
                if (this.CheckUpdateData("addEnchantRate", ref mAddEnchantRate, value))
                    this.MakeDirty();
            }
        }

        [DataObservable]
        [NetworkData((byte)NetworkData.EnchantFailureCount)]
        public int enchantFailureCount
        {
            get { return mEnchantFailureCount; }
            set
            {
                // Fires the enchant event because the failure count is one of the inputs to
                // isFixedEnchant.
                if (this.CheckUpdateData("enchantFailureCount", ref mEnchantFailureCount, value))
                {
                    this.MakeDirty();
                    onChangeEnchant.Invoke(this);
                }
            }
        }

        [DataObservable]
        [NetworkData((byte)NetworkData.TotalEnchantFailureCount)]
        public int totalEnchantFailureCount
        {
            get { return mTotalEnchantFailureCount; }
            set
            {
                if (this.CheckUpdateData("totalEnchantFailureCount", ref mTotalEnchantFailureCount, value))
                    this.MakeDirty();
            }
        }

        [DataObservable]
        [NetworkData((byte)NetworkData.EnchantCount)]
        public int enchantCount
        {
            get { return mEnchantCount; }
            set
            {
                // Observables are always refreshed. Factors are reapplied and the event fired only
                // in count mode, because only then does enchantNumber follow enchantCount.
                if (this.CheckUpdateData("enchantCount", ref mEnchantCount, value))
                {
                    this.UpdateData("isEnchantable", isEnchantable);
                    this.UpdateData("displayName", displayName);
                    this.UpdateData("displayEnchant", displayEnchant);
                    this.UpdateData("isFixedEnchant", isFixedEnchant);
                    this.UpdateData("leftEnchantCount", leftEnchantCount);
                    if (maxEnchantCount > 0)
                    {
                        OnChangeEnchantNumber();
                        onChangeEnchant.Invoke(this);
                    }
                    this.MakeDirty();
                }
            }
        }

        public int enchantNumber
        {
            // The single value used for costs, factors and thresholds: enchantCount in count mode,
            // enchantLevel otherwise.
            get { return maxEnchantCount > 0 ? enchantCount : enchantLevel; }
        }

        public int maxEnchantNumber
        {
            get { return maxEnchantCount > 0 ? maxEnchantCount : maxEnchantLevel; }
        }

        public ItemEnchantIngredients ingredientInfo
        {
            get
            {
                // Setup is called on every read, so the ingredient info is bound to this item each
                // time before it is used.
                ingredients.Setup(this);
                return ingredients;
            }
        }

        public ItemEnchantIngredient ingredient
        {
            // Returns null when there are no ingredient entries.
            get { return ingredientInfo.Count > 0 ? ingredientInfo[0] : null; }
        }

        public void SetupEnchant()
        {
        }

        [DataObservable]
        public bool isEnchantableOrUnfixable
        {
            get { return isEnchantable || isUnfixable; }
        }

        [DataObservable]
        public bool isEnchantable
        {
            get
            {
                // enchantLevel is compared with maxEnchantLevel even in count mode, so count-mode
                // items also need maxEnchantLevel to be above their level. A fixed item is never
                // enchantable; it can only be unfixed.
                if (itemStatus != ItemStatus.Normal || 
                    isUnknown ||
                    enchantLevel >= maxEnchantLevel ||
                    (maxEnchantCount > 0 && enchantCount >= maxEnchantCount))
                    return false;

                return !isFixedEnchant;
            }
        }

        [DataObservable]
        public bool isUnfixable
        {
            get
            {
                // Unlike isEnchantable, this ignores the count limit. The item must be fixed,
                // under the recovery limit, and of an enchant type that ItemManager says can be
                // unfixed.
                if (itemStatus != ItemStatus.Normal ||
                    isUnknown ||
                    enchantLevel >= maxEnchantLevel)
                    return false;

                return isFixedEnchant && recoveryCount < MAX_RECOVERY_COUNT && ItemManager.instance && ItemManager.instance.IsUnfixable(enchantType);
            }
        }

        [DataObservable]
        public virtual bool isFixedEnchant
        {
            get
            {
                // In count mode, a used-up count fixes the item before the threshold test.
                // Otherwise, for example with threshold 7, a +7 item with one failure is fixed. A
                // later success resets the failure count to 0, which unfixes it in level mode.
                if(maxEnchantCount > 0 // 강화 횟수고정인 경우, 강화횟수 채움이 최우선.
                    && enchantCount >= maxEnchantCount)
                {
                    return true;
                }

                return enchantNumber >= minFixedEnchantNumber && enchantFailureCount > 0;
            }
        }
        [DataObservable]
        public Currency enchantCost
        {
            get
            {
                if (enchantCosts.Count == 0)
                    return null;

                // For example, with 5 cost entries and enchant number 8, index 4 is used. A
                // negative number would use index 0.
                return enchantCosts[Mathf.Clamp(enchantNumber, 0, enchantCosts.Count - 1)];
            }
        }

        /// <summary>
        /// Reset before every enchant attempt and when the object goes back to the cache. Only this
        /// class or its subclasses can assign it.
        /// </summary>
        public Factor lastEnchantedOptionFactor { get; protected set; } = Factor.None;
        public float lastEnchantedOptionValue { get; protected set; }

        #endregion

        #region Enchant Internal Method
        protected virtual void OnChangeEnchantNumber()
        {
            // Does nothing when there are no factor entries or no container. Otherwise it copies
            // the entry for the current number into the linked enchantFactor, then makes the
            // container recompute its values.
            var factors = GetEnchantFactor(enchantNumber);
            if (factors == null || !itemFactorContainer)
                return;

            enchantFactor.ApplyValues(factors, true);

            itemFactorContainer.UpdateValues();
        }

        /// <summary>
        /// EnchantItem passes whether the item was fixed before the attempt as the first argument,
        /// and the roll outcome as the second.
        /// </summary>
        protected virtual void OnEnchanted(bool isRecovery, bool isSuccess)
        {
        }
        #endregion //Enchant Internal Method

        #region Enchant Method
        public ItemEnchantFactor GetEnchantFactor(int enchantNumber)
        {
            if (enchantFactors.Count == 0)
                return null;

            // The number is clamped into the list. For example, with 11 entries, numbers 15 and
            // above use the last entry, and negative numbers use the first.
            return enchantFactors[Mathf.Clamp(enchantNumber, 0, enchantFactors.Count - 1)];
        }
        public string GetFactorString(int enchantNumber)
        {
            // Without enchant factors, the container's own description is used, or an empty string
            // when there is no container.
            if (enchantFactors.Count == 0)
                return itemFactorContainer ? FactorManager.GetDescription(itemFactorContainer) : string.Empty;

            enchantNumber = Mathf.Clamp(enchantNumber, 0, enchantFactors.Count - 1);
            return FactorManager.GetDescription(enchantFactors[enchantNumber]);
        }
        /// <summary>
        /// Static scratch object. GetEnchantFactorDiff returns this same instance every time, so a
        /// caller must read it before the next call.
        /// </summary>
        private static ItemEnchantFactor mTempDiffEnchantFactors = new ItemEnchantFactor();
        public ItemEnchantFactor GetEnchantFactorDiff()
        {
            // The target is the next number unless the item is fixed. For example, +3 unfixed
            // targets 4. Returns null when the target is 0 or below, or above maxEnchantNumber.
            int newLevel = enchantNumber + (isFixedEnchant ? 0 : 1);
            if (newLevel <= 0 || newLevel > maxEnchantNumber)
                return null;

            ItemEnchantFactor newFactor = GetEnchantFactor(newLevel);
            ItemEnchantFactor curFactor = this.enchantFactor;
            if (newFactor == null || curFactor == null)
                return null;

            mTempDiffEnchantFactors.Reset();
            mTempDiffEnchantFactors.ApplyValues(newFactor);
            // The difference is the target entry's values minus the values currently in
            // enchantFactor.
            mTempDiffEnchantFactors.SubtractValues(curFactor);

            return mTempDiffEnchantFactors;
        }

        /// <summary>
        /// Adds up each ingredient's rate for the current enchant number. A scroll adds to baseRate
        /// and totalRate only when its unfix flag matches the item's fixed state. Any other
        /// ingredient adds to totalRate alone. Both totals are capped at 1, and the method returns
        /// false when no scroll contributed.
        /// </summary>
        public bool GetEnchantRate(List<Item> ingredients, out float baseRate, out float totalRate, bool checkCount = true)
        {
            baseRate = 0f;
            totalRate = 0f;

            if (!isEnchantableOrUnfixable)
                return false;

            float itemRateSum = 0f;

            for (int i = 0; i < ingredients.Count; ++i)
            {
                Item ingredient = ingredients[i];
                // Null entries and ingredients without a rate entry for this item are skipped.
                if (!ingredient)
                    continue;

                ItemEnchantIngredient outItem;
                ItemEnchantRate enchantRate = ingredient.ingredientInfo.GetItemEnchantRate(this, out outItem);
                if (enchantRate == null)
                    continue;

                float enchantValue = enchantRate.GetEnchantRate(enchantNumber);
                if (checkCount)
                {
                    int spendCount = enchantRate.GetSpendCount(enchantNumber);
                    // With checkCount set, the owner must be non-null. Only unenchanted copies of
                    // the ingredient's template other than this item are counted, which is the
                    // same filter EnchantItem uses when it consumes ingredients.
                    int ownCount = owner.itemInventory.GetItemCount(delegate(Item x)
                    {
                        return ingredient.templateId == x.templateId && x != this && x.enchantNumber == 0;
                    });
                    // An ingredient the owner cannot fully spend is skipped instead of failing the
                    // whole calculation.
                    if (ownCount < spendCount)
                        continue;
                }

                if (ingredient.ingredientInfo.ingredientType == ItemIngredientType.Scroll)
                {
                    if (isFixedEnchant == ingredient.ingredientInfo.unfixEnchant)
                    {
                        totalRate += enchantValue;
                        baseRate += enchantValue;
                        itemRateSum += enchantValue;
                    }
                }
                else
                {
                    totalRate += enchantValue;
                }
            }
            // For example, a scroll at 0.6 and an option at 0.3 give baseRate 0.6 and totalRate
            // 0.9. A scroll at 0.8 with an option at 0.5 gives a totalRate capped at 1.
            baseRate = Mathf.Min(1f, baseRate);
            totalRate = Mathf.Min(1f, totalRate);
            if (itemRateSum == 0f)
                return false;
            return true;
        }

        public Currency GetEnchantCost(Item scrollItem, Item optionItem)
        {
            // Builds the price in the shared static Currency. The base cost, when present, is
            // copied in, and each ingredient's price is added to the count. For example, 100 plus
            // a scroll at 20 plus an option at 30 gives a count of 150.
            mTempEnchantPrice.Reset();

            if (enchantCost != null)
                mTempEnchantPrice.CopyFrom(enchantCost);

            if (scrollItem)
            {
                mTempEnchantPrice.currencyCount += scrollItem.ingredientInfo.GetEnchantPrice(this);
            }
            if (optionItem)
            {
                mTempEnchantPrice.currencyCount += optionItem.ingredientInfo.GetEnchantPrice(this);
            }
            return mTempEnchantPrice;
        }

        /// <summary>
        /// Every check runs before any change: owner, eligibility, rate, affordability, ingredients
        /// not being the target, compatibility and stock. So a false return before the currency is
        /// charged leaves everything as it was. A true return only means an attempt was made, and
        /// enchantSuccess gives the outcome.
        /// </summary>
        public bool EnchantItem(Item scrollItem, Item optionItem, out bool enchantSuccess)
        {
            enchantSuccess = false;
            if (!owner)
            {
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), owner is null");
                return false;
            }

            // Check Available
            if (!isEnchantableOrUnfixable)
            {
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), isEnchantableOrUnfixable is false");
                return false;
            }

            // Check Enchant Rate
            mTempIngredients.Clear();
            if (scrollItem)
                mTempIngredients.Add(scrollItem);
            if (optionItem)
                mTempIngredients.Add(optionItem);

            float rate;
            float baseRate;
            // The roll is compared with the total rate, which includes the option item. An attempt
            // without a matching scroll fails here.
            if (!GetEnchantRate(mTempIngredients, out baseRate, out rate))
            {
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), GetEnchantRate() Failed");
                mTempIngredients.Clear();
                return false;
            }
            mTempIngredients.Clear();

            // Check Enchant Price
            mTempEnchantPrice = GetEnchantCost(scrollItem, optionItem);
            if (mTempEnchantPrice.isValid && !Currency.HasEnough(owner, mTempEnchantPrice, 1))
            {
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), Cost not enough");
                return false;
            }

            // Using the target item as its own scroll or option is rejected, so the target cannot
            // be consumed by its own enchant.
            if (scrollItem && scrollItem == this)
            {
                LogMon.LogError("Item.EnchantItem() : Item(" + debugInfo + "), ScrollItem is SourceItem !!!");
                return false;
            }
            if (optionItem && optionItem == this)
            {
                LogMon.LogError("Item.EnchantItem() : Item(" + debugInfo + "), OptionItem is SourceItem !!!");
                return false;
            }

            // A scroll is required, and it must accept this item as a target.
            if (!scrollItem || !scrollItem.ingredientInfo.CanEnchantItem(this))
            {
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), Scroll.CanEnchantItem() failed");
                return false;
            }
            ItemEnchantIngredient ingredient;
            ItemEnchantRate enchantRate = scrollItem.ingredientInfo.GetItemEnchantRate(this, out ingredient);
            if (enchantRate == null)
            {
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), No ScrollItem ingrendient rate");
                return false;
            }

            if (optionItem && !optionItem.ingredientInfo.CanEnchantItem(this))
            {
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), Option.CanEnchantItem() failed");
                return false;
            }

            // Stock for both ingredients is checked before any currency is taken.
            int scrollSpendCount = scrollItem.ingredientInfo.GetEnchantSpendCount(this);
            if (scrollSpendCount > 0 && !owner.itemInventory.CanDecreaseItemCount(scrollItem.templateId, scrollSpendCount))
            {
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), not enough scrollItem");
                return false;
            }

            int optionSpendCount = optionItem ? optionItem.ingredientInfo.GetEnchantSpendCount(this) : 0;
            if (optionSpendCount > 0 && !owner.itemInventory.CanDecreaseItemCount(optionItem.templateId, optionSpendCount))
            {
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), not enough optionItem");
                return false;
            }

            // Currency is charged before ingredients are consumed, and a failed charge stops the
            // attempt before anything is spent.
            if (!Currency.DecreaseCurrency(owner, mTempEnchantPrice, 1))
            {
                LogMon.LogError("Item.EnchantItem() : Item(" + debugInfo + "), Currency.DecreaseCurrency() failed !!!");
                return false;
            }

            lastEnchantedOptionFactor = Factor.None;
            lastEnchantedOptionValue = 0f;
            // Spend Item
            if (scrollSpendCount > 0)
            {
                // Only unenchanted stacks other than the target are consumed. Any stack brought
                // down to zero is marked Consumed.
                owner.itemInventory.DecreaseItemCount(scrollItem.templateId, scrollSpendCount, (consumed, oldCount, newCount) =>
                {
                    Item item = consumed as Item;
                    if (item && newCount <= 0)
                    {
                        item.itemStatus = ItemStatus.Consumed;
                    }
                }, "EnchantItem.Scroll", delegate(NorneFen.GDK.Item iterItem)
                {
                    return ((Item)iterItem).enchantNumber == 0 && iterItem != this;
                });
            }

            if (optionSpendCount > 0)
            {
                owner.itemInventory.DecreaseItemCount(optionItem.templateId, optionSpendCount, (consumed, oldCount, newCount) =>
                {
                    Item item = consumed as Item;
                    if (item && newCount <= 0)
                    {
                        item.itemStatus = ItemStatus.Consumed;
                    }
                }, "EnchantItem.Option", delegate(NorneFen.GDK.Item iterItem)
                {
                    return ((Item)iterItem).enchantNumber == 0 && iterItem != this;
                });
            }

            // Try Enchant
            float random = UnityEngine.Random.Range(0f, 1f);
            bool isEnchantSuccess = false;
            // The state before the attempt is captured before the setters below change it. The
            // OnEnchanted hook and the log both use these values.
            bool preFixed = isFixedEnchant;
            int preEnchantNumber = enchantNumber;
            int preEnchantLevel = enchantLevel;
            int preEnchantCount = this.enchantCount;
            string enchantLogKey = "EnchantItem.Success";
            if (random <= rate)
            {
                isEnchantSuccess = true;
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), Success (" + random + ")");
                enchantSuccess = true;

                // On a fixed item, a success with an unfix scroll spends one recovery. On an
                // unfixed item, a success with a normal scroll raises the level. Any other
                // combination is only logged.
                if (isFixedEnchant && scrollItem.ingredientInfo.unfixEnchant)
                {
                    recoveryCount += 1;
                }
                else if (!isFixedEnchant && !scrollItem.ingredientInfo.unfixEnchant)
                {
                    enchantLevel += 1;
                }
                else
                {
                    LogMon.LogError("Item.EnchantItem() error : item(" + debugInfo + ") has invalid fixed status (" + (isFixedEnchant ? "True" : "False") + ") / " + (scrollItem.ingredientInfo.unfixEnchant ? "True" : "False") + ") !!!", this);
                }
                // Every attempt, success or failure, adds one to enchantCount. In count mode this
                // alone moves enchantNumber forward.
                enchantCount += 1;
                // Clearing the failure count on success is what unfixes an item in level mode,
                // because isFixedEnchant needs at least one failure.
                enchantFailureCount = 0;
            }
            else
            {
                isEnchantSuccess = false;
                if (AppManager.debugMode) LogMon.Log("Item.EnchantItem() : Item(" + debugInfo + "), Failed(" + random + ")");
                enchantLogKey = "EnchantItem.Failed";
                // The log key comes from the number before the attempt. For example, with
                // thresholds 7 and 10, a failure at +5 logs Failed, at +8 logs Fixed, and at +10
                // logs Destruction.
                if (preEnchantNumber >= minDestructiveEnchantNumber)
                {
                    enchantLogKey = "EnchantItem.Destruction";
                }
                else if (preEnchantNumber >= minFixedEnchantNumber)
                {
                    enchantLogKey = "EnchantItem.Fixed";
                }

                enchantCount += 1;
                enchantFailureCount += 1;
                // At or above minFixedEnchantNumber, this first failure makes isFixedEnchant true.
                totalEnchantFailureCount += 1;

                if(preEnchantNumber >= minDestructiveEnchantNumber)
                {
                    // The short message is empty, so the trash log key is just ".Trash", or
                    // ".Delete" when trashing falls back to deletion.
                    Trash(owner, ItemStatus.EnchantFailed, NetworkSystemLogLevel.Information, string.Empty, string.Empty);
                }

                // UI 를 위한 이벤트 콜 강제 실행
                OnChangeEnchantNumber();
                onChangeEnchant.Invoke(this);
            }

            // Republished after either outcome, because the failure-count change can flip the
            // fixed state without going through the setters that normally publish it.
            this.UpdateData("displayName", displayName);
            this.UpdateData("isFixedEnchant", isFixedEnchant);
            OnEnchanted(preFixed, isEnchantSuccess);

            if (owner.useSystemLog)
            {
                owner.AddSystemLog(NetworkSystemLogLevel.Information, enchantLogKey, string.Empty, "OldLevel", preEnchantLevel.ToString(), "OldCount", preEnchantCount.ToString(), "Rate", rate.ToString(), "Random", random.ToString()).AddLogValues(this, "Item").AddLogValues(scrollItem, "Item.Scroll").AddLogValues(optionItem, "Item.Option");
            }
            return true;
        }
        #endregion

        public virtual void SetupIAPProducts()
        {
            // Does nothing when no IAP manager exists. Entries without a product id are skipped.
            if (!IAPManager.instance)
                return;

            for (int i = 0; i < priceList.Count; ++i)
            {
                ItemPrice itemPrice = priceList[i];
                if (string.IsNullOrEmpty(itemPrice.productId))
                    continue;

                IAPManager.instance.RegisterObserver(itemPrice.productId, this);
            }
        }

        public ItemPrice GetItemPrice(string productId)
        {
            // Linear search that returns the first entry with a matching product id, or null.
            for (int i = 0; i < priceList.Count; ++i)
            {
                if (priceList[i].productId == productId)
                    return priceList[i];
            }
            return null;
        }

        public bool OnPurchaseProduct(IAPProduct product, IAPTransaction transaction)
        {
            LogMon.Log(string.Format("<b>Item.OnPurchaseProduct() : item({0}), productId({1})</b>", debugInfo, product.productId));

            // A purchase that arrives without a self character or player, or while the character
            // is still loading, is logged with its transaction details and refused.
            if (!D.selfCharacter || !D.selfPlayer)
            {
                SystemLogRequest.Send2(LoginManager.instance.selfUserId, NetworkSystemLogLevel.Information, "IAP.PurchaseProduct.NoSelfCharacter", string.Empty, "ProductId", transaction.productId, "PurchaseId", transaction.purchaseId, "TransactionId", transaction.transactionId, "Receipt", transaction.receipt, "StoreId", transaction.storeId, "Item_TemplateId", templateId.ToString(), "Item_TemplateName", templateName);
                return false;
            }

            if (D.selfCharacter.IsLoadingNetworkData())
            {
                SystemLogRequest.Send2(LoginManager.instance.selfUserId, NetworkSystemLogLevel.Information, "IAP.PurchaseProduct.LoadingCharacter", string.Empty, "ProductId", transaction.productId, "PurchaseId", transaction.purchaseId, "TransactionId", transaction.transactionId, "Receipt", transaction.receipt, "StoreId", transaction.storeId, "Item_TemplateId", templateId.ToString(), "Item_TemplateName", templateName);
                return false;
            }

            ItemPrice itemPrice = GetItemPrice(product.productId);
            if (itemPrice == null)
            {
                LogMon.LogError("Item.OnPurchaseProduct() error : not ItemPrice,");
                return false;
            }

            // The bought unit is granted through SuccessBuyItem with the matched price. A failure
            // is logged and the purchase is refused.
            if (!D.selfCharacter.SuccessBuyItem(this, 1, itemPrice))
            {
                LogMon.LogError("Item.OnPurchaseProduct() error : Character.SuccessBuyItem() failed,");
                return false;
            }

            D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "IAP.PurchaseComplete", string.Empty, "ProductId", product.productId, "), TransactionId(", transaction.transactionId, "), Receipt(", transaction.receipt, "PurchaseCount", itemCount.ToString(), "Price", itemPrice.ToString()).AddLogValues(this, "Item");
            // The buying character is marked dirty so the granted purchase is saved.
            D.selfCharacter.MakeDirty();
            return true;
        }

        public void OnPurchaseFailed(IAPProduct product, string failureReason)
        {
            // Only logs the failure through the self character, which must exist.
            D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "IAP.PurchaseFailed", string.Empty, "ProductId", product.productId, "Reason", failureReason).AddLogValues(this, "Item");
        }

        /// <summary>
        /// Wired to the testAddToSelfInventory editor button.
        /// </summary>
        public void TestAddToSelfInventory()
        {
            if (!D.selfCharacter || !D.selfCharacter.itemInventory)
            {
                LogMon.LogError("Item.TestAddToSelfInventory() error : No SelfCharacter or No SelfInventory !!!");
                return;
            }

            // Creates a new instance of this template with a new id, rather than adding this
            // object.
            Item newItem = ItemManager.instance.CreateInstance(templateId, Guid.NewGuid()) as Item;
            if (!newItem)
            {
                LogMon.LogError("Item.TestAddToSelfInventory() error : Failed to CreateInstance() !!!");
                return;
            }

            if (newItem.useSystemLog)
            {
                newItem.AddSystemLog(NetworkSystemLogLevel.Information, "Item.AddTest", string.Empty, "ItemBag", D.selfCharacter.itemInventory.bagName);
            }

            // The unknown flag and the count are set before SetupItem runs and before the item is
            // added to the inventory.
            newItem.isUnknown = this.dropAsUnknown;
            newItem.itemCount = this.testAddCount;
            newItem.SetupItem(true);
            if (!D.selfCharacter.itemInventory.AddItem(newItem))
            {
                LogMon.LogError("Item.TestAddToSelfInventory() error : Failed to ItemBag.AddItem() !!!");
                return;
            }
        }

        public virtual bool ValidateItem()
        {
            // Returns true only when data was changed: a price's parentItem was reattached, or
            // sellPrice.checkEnough was cleared. Invalid prices and a container without an
            // operator are only logged.
            bool isChanged = false;
            foreach (ItemPrice itemPrice in priceList)
            {
                if (itemPrice.parentItem != this)
                {
                    isChanged = true;
                    itemPrice.parentItem = this;
                }
                if (!itemPrice.isValidWihoutCount)
                {
                    LogMon.LogError("Item.ValidateItem() error : Item( " + this.templateName + ") priceList is not valid !!!", this);
                }
            }

            if (itemFactorContainer && itemFactorContainer.valueOp == ValueOperator.None)
            {
                LogMon.LogError("Item.ValidateItem() error : Item (" + this.debugInfo + ") ItemFactorContainer.valueOp is None !!!", this);
            }

            if (sellPrice.checkEnough)
            {
                isChanged = true;
                sellPrice.checkEnough = false;
            }

            return isChanged;
        }

        public override void OnRequestDeleteNetworkData(RequestPacket request)
        {
            base.OnRequestDeleteNetworkData(request);
            // Deleting is expected only for items already given a non-Normal status, for example
            // by Trash. A Normal item is logged as an error, but the base handling has already
            // run.
            if (itemStatus == ItemStatus.Normal)
            {
                LogMon.LogError("Item.OnRequestDeleteNetworkData() error : ItemStatus is Normal, Item (" + this.debugInfo + ")");
            }
        }
    }
}
