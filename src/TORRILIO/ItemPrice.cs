/*
 * Extends Currency with what a shop shows for an item offer: a name, icon and description that
 * fall back to the parent item, the number of items sold, and an optional in-app product. For
 * IAP-type prices with an IAPManager present, the product is looked up by productId. Its localized
 * price and description then take precedence, and currency icons are hidden. The parent item is
 * serialized to JSON as its template id and resolved back through ItemManager.
 */
using System;
using NorneFen;
using NorneFen.IAP;
using Newtonsoft.Json;
using UnityEngine;

namespace TORRILIO
{
    [Serializable]
    public class ItemPrice : Currency
    {
        [SerializeField]
        private Sprite _iconSprite;

        [Template(typeof(Item))]
        [SerializeField]
        private Item _parentItem;

        [JsonProperty]
        public string priceForEditor;

        [JsonProperty]
        [SerializeField]
        [Localization]
        private string _shopDisplayName = string.Empty;

        [JsonProperty]
        [DataObservable]
        [IAPProductAttribute]
        public string productId = string.Empty;

        [JsonProperty]
        [DataObservable]
        public int itemCount = 1;

        [JsonProperty]
        [SerializeField]
        [Localization]
        private string _shopDescription = string.Empty;

        [NonSerialized]
        private IAPProduct mProduct;

        [DataObservable]
        public string shopDisplayName
        {
            // Falls back in order: explicit name; empty without a parent; the parent's template
            // name for a single item; otherwise the localized parent name with the count in N0
            // format, such as 1,500 for 1500 under an English culture.
            get
            {
                if (!string.IsNullOrEmpty(_shopDisplayName))
                {
                    return _shopDisplayName;
                }

                if (!parentItem)
                {
                    return string.Empty;
                }

                if (itemCount == 1)
                {
                    return parentItem.templateName;
                }

                return $"{LocalizationManager.instance.Get(parentItem.templateName)} ({itemCount:N0})";
            }
        }

        [DataObservable]
        public Sprite iconSprite
        {
            // An explicit sprite wins; otherwise the parent's icon, or null without a parent.
            get
            {
                if ((bool)_iconSprite)
                {
                    return _iconSprite;
                }

                return parentItem ? parentItem.iconSprite : null;
            }
        }

        [DataObservable]
        public string shopDescription
        {
            // Order: the store product's localized description, the explicit description, the
            // parent's description, then empty.
            get
            {
                if (product != null && !string.IsNullOrEmpty(product.localizedDescription))
                {
                    return product.localizedDescription;
                }

                if (!string.IsNullOrEmpty(_shopDescription))
                {
                    return _shopDescription;
                }

                if (!parentItem)
                {
                    return string.Empty;
                }

                return parentItem.description;
            }
        }

        [DataObservable]
        public IAPProduct product
        {
            get
            {
                // A found product is kept in mProduct for later reads; a null result is looked up
                // again on the next access.
                if (mProduct == null && !string.IsNullOrEmpty(productId) && currencyType == CurrencyType.IAP && (bool)IAPManager.instance)
                {
                    mProduct = IAPManager.instance.GetProduct(productId);
                }

                return mProduct;
            }
        }

        public override string displayPrice
        {
            get
            {
                if (product != null && !string.IsNullOrEmpty(product.localizedPriceString))
                {
                    return product.localizedPriceString;
                }

                return base.displayPrice;
            }
        }

        public override Sprite currencySprite
        {
            get
            {
                // Prices backed by a store product show no currency icon; the small sprite below
                // follows the same rule.
                if (product != null)
                {
                    return null;
                }

                return base.currencySprite;
            }
        }

        public override Sprite currencySmallSprite
        {
            get
            {
                if (product != null)
                {
                    return null;
                }

                return base.currencySmallSprite;
            }
        }

        [JsonProperty]
        public Guid parentItemId
        {
            get
            {
                if (!parentItem)
                {
                    return Guid.Empty;
                }

                return parentItem.templateId;
            }
            // Resolves the template through ItemManager; with no ItemManager the parent is set to
            // null.
            set
            {
                parentItem = (ItemManager.instance ? ItemManager.instance.GetTemplate(value) as Item : null);
            }
        }

        [DataObservable]
        public Item parentItem
        {
            get
            {
                return _parentItem;
            }
            set
            {
                if (this.CheckUpdateData("parentItem", ref _parentItem, value))
                {
                }
            }
        }

        /// <summary>
        /// Both validity checks also require a positive itemCount and a parent item.
        /// </summary>
        public override bool isValid => base.isValid && itemCount > 0 && (bool)parentItem;

        public override bool isValidWihoutCount => base.isValidWihoutCount && itemCount > 0 && (bool)parentItem;

        public ItemPrice()
        {
        }

        public ItemPrice(CurrencyType currencyType, int currencyCount, int itemCount)
            : base(currencyType, currencyCount)
        {
            this.itemCount = itemCount;
        }

        public override string ToString()
        {
            return $"{currencyType}({displayPrice}/{currencyCount})-({(string.IsNullOrEmpty(productId) ? string.Empty : productId)})";
        }

        /// <summary>
        /// Copies the source's resolved shopDisplayName and shopDescription, fallbacks included,
        /// into this price's explicit fields, so the copy keeps that text without the source's
        /// parent or product. The scaler list is refilled entry by entry rather than pointing at
        /// the source's list.
        /// </summary>
        public void CopyFrom(ItemPrice source)
        {
            base.CopyFrom(source);
            _shopDisplayName = source.shopDisplayName;
            _shopDescription = source.shopDescription;
            productId = source.productId;
            parentItem = source.parentItem;
            itemCount = source.itemCount;
            currencyScalerList.Clear();
            for (int i = 0; i < source.currencyScalerList.Count; i++)
            {
                currencyScalerList.Add(source.currencyScalerList[i]);
            }
        }

        /// <summary>
        /// Leaves itemCount at 0 and no parent, so isValid stays false until both are set again.
        /// </summary>
        public override void Reset()
        {
            _shopDisplayName = string.Empty;
            _shopDescription = string.Empty;
            parentItem = null;
            itemCount = 0;
            base.Reset();
        }
    }
}
