/*
 * Models a price or reward. It is either a built-in currency type, counted on the character, or a
 * custom item named by a template id string, counted in the character's item inventory. The stored
 * count goes through an optional list of scalers to give the effective amount. The display text,
 * the enough check and the increase and decrease helpers all use that effective amount. The static
 * helpers send CustomItem amounts to the inventory and other types to the character's currency
 * counters, and IAP always counts as affordable. The resolved currency item is cached in a
 * non-serialized field and looked up again when the type or id no longer matches it.
 */
using NorneFen;
using NorneFen.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TORRILIO
{
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public class Currency : IDataContainer
    {
        /// <summary>
        /// Has no JsonProperty, so with opt-in serialization it is never written to JSON. The
        /// constructors create it empty, and scaledCurrencyCount combines its non-null entries.
        /// </summary>
        public List<ICurrencyScaler> currencyScalerList;

        [DataObservable, JsonProperty]
        public CurrencyType currencyType;

        /// <summary>
        /// Used only when currencyType is CustomItem. The currencyItem getter parses it into a
        /// Guid, and unparsable text falls back to Guid.Empty.
        /// </summary>
        [Template(typeof(Item)), JsonProperty]
        public string customItemId;

        [JsonProperty]
        public int currencyCount;

        /// <summary>
        /// When false, displayPrice always uses the "Enough" format, whatever the balance.
        /// </summary>
        [JsonProperty]
        public bool checkEnough;

        /// <summary>
        /// Cache for currencyItem, checked against the current type or id on each access.
        /// </summary>
        [NonSerialized]
        private Item mCurrencyItem;

        /// <summary>
        /// Defaults to Gold with a count of 0, which isValid reports as invalid until a count is
        /// set.
        /// </summary>
        public Currency()
        {
            currencyScalerList = new List<ICurrencyScaler>();
            currencyType = CurrencyType.Gold;
            customItemId = Guid.Empty.ToString();
            checkEnough = true;
        }

        public Currency(CurrencyType currencyType, int currencyCount) : this()
        {
            this.currencyType = currencyType;
            this.currencyCount = currencyCount;
        }

        /// <summary>
        /// Repeats the default setup instead of chaining this(). A null or destroyed item yields
        /// None with 0. An ItemCurrency is expressed in its own currency type, so with
        /// baseItemScale 100 and itemCount 3 the count is 300. Any other item becomes CustomItem
        /// with its template id and the raw count.
        /// </summary>
        public Currency(Item item, int itemCount)
        {
            currencyScalerList = new List<ICurrencyScaler>();
            currencyType = CurrencyType.Gold;
            customItemId = Guid.Empty.ToString();
            checkEnough = true;

            if (!item)
            {
                currencyType = CurrencyType.None;
                currencyCount = 0;
                return;
            }

            ItemCurrency currencyItem = item as ItemCurrency;
            if (currencyItem)
            {
                this.currencyType = currencyItem.currencyType;
                this.currencyCount = currencyItem.baseItemScale * itemCount;
            }
            else
            {
                this.currencyType = CurrencyType.CustomItem;
                this.customItemId = item.templateId.ToString();
                this.currencyCount = itemCount;
            }
        }

        [DataObservable]
        public int scaledCurrencyCount
        {
            // Multiplies all scales and sums all deltas, then applies count * scale + delta,
            // clamped at 0 and truncated. Example: count 100 with scalers (1.5, +10) and (0.8, -5)
            // gives a scale of 1.2 and a delta of 5, so the result is 125. A zero product returns
            // 0 at once and ignores the remaining deltas.
            get
            {
                float count = 1;
                float delta = 0;
                for (int i=0; i<currencyScalerList.Count; i++)
                {
                    if (currencyScalerList[i] != null)
                    {
                        count *= currencyScalerList[i].currencyCountScale;
                        delta += currencyScalerList[i].currencyCountDelta;
                    }

                    if (count == 0)
                        return 0;
                }
                return (int)Mathf.Max(this.currencyCount * count + delta, 0);
            }
        }

        [DataObservable]
        public virtual string displayPrice
        {
            get
            {
                // With checkEnough true and no self character, the "NotEnough" format is chosen.
                // The number is formatted with group separators.
                if ((checkEnough == false) || (D.selfCharacter && HasEnough(D.selfCharacter, this)))
                    return LocalizationManager.instance.Format("Format/Currency/Enough", scaledCurrencyCount.ToString("N0"));
                else
                    return LocalizationManager.instance.Format("Format/Currency/NotEnough", scaledCurrencyCount.ToString("N0"));
            }
        }

        public Item currencyItem
        {
            // For CustomItem it reloads the template when the cache is empty or holds another id.
            // For other types it reuses a cached ItemCurrency of the same type, or otherwise asks
            // CurrencyManager, which gives null for a type with no registered root template.
            get
            {
                if (currencyType == CurrencyType.CustomItem)
                {
                    Guid itemId = Guid.Empty;
                    try
                    {
                        itemId = new Guid(customItemId);
                    }
                    catch(Exception)
                    {
                        itemId = Guid.Empty;
                    }

                    if ((mCurrencyItem == null) || mCurrencyItem.templateId != itemId)
                        mCurrencyItem = ItemManager.instance.GetTemplate(itemId) as Item;
                }
                else
                {
                    ItemCurrency currencyItem = mCurrencyItem as ItemCurrency;
                    if (currencyItem && currencyItem.currencyType == currencyType)
                        return mCurrencyItem;

                    mCurrencyItem = CurrencyManager.instance.GetCurrencyItem(currencyType);
                }

                return mCurrencyItem;
            }
        }

        [DataObservable]
        public virtual Sprite currencySprite
        {
            get
            {
                return currencyItem ? currencyItem.iconSprite : null;
            }
        }

        [DataObservable]
        public virtual Sprite currencySmallSprite
        {
            get
            {
                return currencyItem ? currencyItem.smallIconSprite : null;
            }
        }

        [DataObservable]
        public virtual bool isValid
        {
            get
            {
                // Checks the raw currencyCount, not the scaled one, so a positive count scaled
                // down to 0 still counts as valid.
                return (currencyType != CurrencyType.None) && (currencyCount > 0);
            }
        }

        [DataObservable]
        public virtual bool isValidWihoutCount
        {
            get
            {
                return currencyType != CurrencyType.None;
            }
        }

        [DataObservable]
        public virtual bool hasEnough => HasEnough(D.selfCharacter, this);

        /// <summary>
        /// Returns 0 when the character is null or the currency item cannot be resolved, so an
        /// unresolved currency counts as nothing owned.
        /// </summary>
        public static ulong GetItemCount(Character character, Currency currency)
        {
            if ((currency.currencyItem == null) || (character == null))
                return 0;

            if (currency.currencyType == CurrencyType.CustomItem)
            {
                if (character.itemInventory == null)
                    return 0;

                return (ulong)character.itemInventory.GetItemCount(currency.currencyItem.templateId);
            }

            return character.GetCurrencyCount(currency.currencyType);
        }
        /// <summary>
        /// IAP always passes. Otherwise it compares the owned amount with the scaled count times
        /// the multiplier; a scaled count of 125 with multiplier 2 needs 250.
        /// </summary>
        public static bool HasEnough(Character character, Currency currency, int multiplier = 1)
        {
            if (currency.currencyType == CurrencyType.IAP)
                return true;

            return GetItemCount(character, currency) >= (ulong)(currency.scaledCurrencyCount * multiplier);
        }

        /// <summary>
        /// An invalid currency (None, or a count of 0 or less) returns true without changing
        /// anything. CustomItem fails only when the character has no inventory. Other types go to
        /// the type overload with the scaled count times the multiplier.
        /// </summary>
        public static bool IncreaseCurrency(Character character, Currency currency, int multiplier, string shortMessage = "", string fullMessage = "", params string[] logValues)
        {
            if (!currency.isValid)
                return true;

            if (currency.currencyType == CurrencyType.CustomItem)
            {
                if (character.itemInventory == null)
                    return false;

                NorneFen.GDK.Item item;
                return character.itemInventory.IncreaseItemCount(currency.currencyItem.templateId, currency.scaledCurrencyCount * multiplier, out item, null, shortMessage);
            }

            return IncreaseCurrency(character, currency.currencyType, currency.scaledCurrencyCount * multiplier, shortMessage, fullMessage, logValues);
        }

        /// <summary>
        /// IAP succeeds without change, and CustomItem fails because there is no item id here. The
        /// new total is computed as a long, so a negative count works as a spend: a balance of 50
        /// with -80 would give -30, so the call returns false and the balance stays the same.
        /// </summary>
        public static bool IncreaseCurrency(Character character, CurrencyType currencyType, long currencyCount, string shortMessage = "", string fullMessage = "", params string[] logValues)
        {
            if (currencyType == CurrencyType.IAP)
                return true;

            if (currencyType == CurrencyType.CustomItem)
                return false;

            long newCount = (long)character.GetCurrencyCount(currencyType) + currencyCount;
            if (newCount < 0)
                return false;

            character.SetCurrencyCount(currencyType, (ulong)newCount, shortMessage, fullMessage, logValues);
            return true;
        }

        public static bool DecreaseCurrency(Character character, Currency currency, int multiplier, string shortMessage = "", string fullMessage = "", params string[] logValues)
        {
            if (!currency.isValid)
                return true;

            if (currency.currencyType == CurrencyType.CustomItem)
            {
                if (character.itemInventory == null)
                    return false;

                return character.itemInventory.DecreaseItemCount(currency.currencyItem.templateId, currency.scaledCurrencyCount * multiplier, null, shortMessage);
            }

            return DecreaseCurrency(character, currency.currencyType, currency.scaledCurrencyCount * multiplier, shortMessage, fullMessage, logValues);
        }

        /// <summary>
        /// A balance of 300 minus 125 stores 175. A balance of 100 minus 125 would be -25, so the
        /// call returns false and nothing is written.
        /// </summary>
        public static bool DecreaseCurrency(Character character, CurrencyType currencyType, int currencyCount, string shortMessage = "", string fullMessage = "", params string[] logValues)
        {
            if (currencyType == CurrencyType.IAP)
                return true;

            if (currencyType == CurrencyType.CustomItem)
                return false;

            long newCount = (long)character.GetCurrencyCount(currencyType) - currencyCount;
            if (newCount < 0)
                return false;

            character.SetCurrencyCount(currencyType, (ulong)newCount, shortMessage, fullMessage, logValues);
            return true;
        }

        /// <summary>
        /// Shows the template name, or the enum name when no item resolves, followed by the
        /// displayed price and the raw count.
        /// </summary>
        public override string ToString()
        {
            return (currencyItem ? currencyItem.templateName : currencyType.ToString()) + "(" + displayPrice + "/"+ currencyCount.ToString()+")";
        }

        /// <summary>
        /// Copies only type, id and count; the scalers and checkEnough stay as they were. The
        /// cached item is revalidated on the next currencyItem access. Observers of isValid are
        /// notified afterwards.
        /// </summary>
        public void CopyFrom(Currency source)
        {
            currencyType = source.currencyType;
            customItemId = source.customItemId;
            currencyCount = source.currencyCount;
            this.UpdateData("isValid", isValid);
        }

        public virtual void Reset()
        {
            currencyType = CurrencyType.None;
            customItemId = Guid.Empty.ToString();
            currencyCount = 0;
            this.UpdateData("isValid", isValid);
        }

        /// <summary>
        /// Increase and Decrease always act on D.selfCharacter.
        /// </summary>
        public bool Increase(int multiplier = 1, string shortMessage = "", string fullMessage = "", params string[] logValues)
        {
            return IncreaseCurrency(D.selfCharacter, this, multiplier, shortMessage, fullMessage, logValues);
        }

        public bool Decrease(int multiplier = 1, string shortMessage = "", string fullMessage = "", params string[] logValues)
        {
            return DecreaseCurrency(D.selfCharacter, this, multiplier, shortMessage, fullMessage, logValues);
        }
    }
}
