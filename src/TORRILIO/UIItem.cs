/*
 * Data-bound view of one item that adds drop rates, known state, a replaceable icon, an enchant
 * label and better or worse markers to the GDK item view. Its setters go through CheckUpdateData,
 * and derived properties are announced by name with UpdateData, which is how bound UI learns of
 * changes. The view subscribes to Item.onChangeEnchant when it is created or taken from the cache,
 * and unsubscribes when it is returned to the cache or destroyed. RefreshItem recomputes the drop
 * rates and the markers whenever the shown item is refreshed.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TORRILIO
{
    public class UIItem : NorneFen.GDK.UIItem
    {
        [DataObservable]
        new public Item item
        {
            get
            {
                return base.item as Item;
            }
            set
            {
                base.item = value;
            }
        }

        float mSystemDropRate;
        [DataObservable]
        public float systemDropRate
        {
            get
            {
                return mSystemDropRate;
            }
            set
            {
                this.CheckUpdateData("systemDropRate", ref mSystemDropRate, value);
            }
        }

        float mDropRate;
        [DataObservable]
        public float dropRate
        {
            get
            {
                return mDropRate;
            }
            set
            {
                this.CheckUpdateData("dropRate", ref mDropRate, value);
            }
        }

        /// <summary>
        /// A plain field, so it is published only by the explicit UpdateData call in
        /// RefreshDropRate.
        /// </summary>
        [DataObservable]
        public bool isKnown;

        Sprite mCustomIconSprite = null;
        public Sprite customIconSprite
        {
            get
            {
                return mCustomIconSprite;
            }
            set
            {
                // The empty name means no notification for this property itself; only the
                // dependent iconSprite is announced when CheckUpdateData reports a change.
                if (this.CheckUpdateData(string.Empty, ref mCustomIconSprite, value))
                {
                    this.UpdateData("iconSprite");
                }
            }
        }

        [DataObservable]
        public Sprite iconSprite
        {
            get
            {
                // A custom sprite wins over the item's own icon, and with neither the result is
                // null.
                if(customIconSprite)
                {
                    return customIconSprite;
                }
                return item ? item.iconSprite : null;
            }
        }

        /// <summary>
        /// -1 means no override: while this is negative, the getter follows the item's own enchant
        /// level.
        /// </summary>
        int mEnchantLevel = -1;
        [DataObservable]
        public int enchantLevel
        {
            get
            {
                if(!item)
                {
                    return 0;
                }
                // With no item the level is 0; otherwise a stored level of -1 with an item at +3
                // gives 3, and after setting 5 the result is 5.
                return mEnchantLevel < 0 ? item.enchantLevel : mEnchantLevel;
            }
            set
            {
                if (this.CheckUpdateData("enchantLevel", ref mEnchantLevel, value))
                {
                    // displayEnchant is derived from enchantLevel, so it is announced whenever the
                    // level changes.
                    this.UpdateData("displayEnchant");
                }
            }
        }

        string mCustomText = null;
        [DataObservable]
        public string customText
        {
            get
            {
                return mCustomText;
            }
            set
            {
                this.CheckUpdateData("customText", ref mCustomText, value);
            }
        }

        [DataObservable]
        public string displayEnchant
        {
            get
            {
                // Level 0 shows nothing and level 3 shows "+3".
                return enchantLevel == 0 ? string.Empty : StringBuilderExtensions.Concat("+", enchantLevel.ToString());
            }
        }

        public Image betterImage;
        public Image worseImage;
        public Tweener tweener;
        public LayoutElement layoutElement;
        bool mIgnoreLayout;

        public Character itemPicker
        {
            get
            {
                return mItemPicker;
            }
            set
            {
                // The null name stores the picker without announcing any property; RefreshDropRate
                // reads it later.
                this.CheckUpdateData(null, ref mItemPicker, value);
            }
        }

        public Character itemSpawner
        {
            get
            {
                return mItemSpawner;
            }
            set
            {
                this.CheckUpdateData(null, ref mItemSpawner, value);
            }
        }

        Character mItemPicker = null;
        Character mItemSpawner = null;

        protected override void Awake()
        {
            base.Awake();

            if (layoutElement)
            {
                // Saves the prefab's ignoreLayout so InstantiateFromCache can restore it when a
                // cached view is reused.
                mIgnoreLayout = layoutElement.ignoreLayout;
            }

            Item.onChangeEnchant.Add(OnChangeEnchant);

            InitImages();
        }

        protected override void InstantiateFromCache()
        {
            base.InstantiateFromCache();

            if (layoutElement)
            {
                layoutElement.ignoreLayout = mIgnoreLayout;
            }

            Item.onChangeEnchant.Add(OnChangeEnchant);

            InitImages();
        }

        protected override void OnReturnToCache()
        {
            // Writes the field directly, so no change is announced while the view goes back into
            // the cache.
            mCustomIconSprite = null;
            InitImages();

            base.OnReturnToCache();
            // Paired with the Add in Awake and InstantiateFromCache, so a cached view stops
            // reacting to enchant changes.
            Item.onChangeEnchant.Remove(OnChangeEnchant);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Item.onChangeEnchant.Remove(OnChangeEnchant);
        }

        protected void InitImages()
        {
            // Both markers start hidden, and RefreshBetterImage turns them on when they apply.
            if (betterImage && betterImage.enabled)
            {
                betterImage.enabled = false;
            }

            if (worseImage && worseImage.enabled)
            {
                worseImage.enabled = false;
            }
        }

        public override void RefreshItem()
        {
            base.RefreshItem();
            RefreshDropRate();
            RefreshBetterImage();
        }

        public void RefreshDropRate()
        {
            int knownCount = -1;
            // Resets to defaults first, so a missing picker, item, spawner or monster controller
            // leaves both rates at 0 and isKnown false.
            dropRate = 0;
            systemDropRate = 0;

            if (itemPicker && item && itemSpawner && itemSpawner.monsterController)
            {
                knownCount = itemPicker.huntingStats.GetItemCount(itemSpawner.templateId, item.templateId);
                systemDropRate = itemSpawner.monsterController.dropItemSpawner.GetDropRate(item.templateId);
                dropRate = itemPicker.huntingStats.GetItemDropRate(itemSpawner.templateId, item.templateId);
            }

            // Known only when the hunting stats return a count of zero or more for this spawner
            // and item pair.
            this.isKnown = knownCount >= 0;

            // Publishes the values even when the setters saw no change.
            this.UpdateData("systemDropRate", systemDropRate);
            this.UpdateData("dropRate", dropRate);
            this.UpdateData("isKnown", isKnown);
        }

        protected override void OnChangeItem()
        {
            base.OnChangeItem();

            if(!item)
            {
                // An empty slot cannot stay selected.
                isSelected = false;
            }

            // iconSprite depends on the item, so it is announced by name.
            this.UpdateData("iconSprite");
            RefreshBetterImage();
        }

        protected virtual void OnChangeEnchant(Item changedItem)
        {
            // Called for every item whose enchant changes; only a change to the shown item
            // refreshes the markers.
            if(item == changedItem)
            {
                RefreshBetterImage();
            }
        }

        public override void OnClickTemplate()
        {
            base.OnClickTemplate();

            if(!item)
            {
                return;
            }

            // Registered click handlers take over, and the detail dialog opens only when none are
            // registered.
            if(onClickTemplate.delegates.Count > 0)
            {
                return;
            }

            var uiDlgItemDetail = UIDlgItemDetail.instance;
            // Reuses an open detail dialog; otherwise it opens "ItemDetail" under this transform.
            if(!uiDlgItemDetail)
            {
                uiDlgItemDetail = DialogManager.instance.OpenDialog<UIDlgItemDetail>("ItemDetail", transform);
            }
            uiDlgItemDetail.item = item;
        }

        public void RefreshBetterImage()
        {
            if(!betterImage && !worseImage)
            {
                return;
            }

            bool isBetter = false;
            bool isWorse = false;
            // An empty slot or an unknown item shows neither marker.
            if(item && !item.isUnknown)
            {
                isBetter = item.isBetterThanEquipped;
                isWorse = item.isWorseThanEquipped;
            }

            // The enabled flag is written only when it differs from the wanted state.
            if(betterImage && betterImage.enabled != isBetter)
            {
                betterImage.enabled = isBetter;
            }

            if(worseImage && worseImage.enabled != isWorse)
            {
                worseImage.enabled = isWorse;
            }
        }
    }
}
