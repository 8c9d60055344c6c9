/*
 * Singleton currency manager. After awake it builds a lookup from each currency type to its root
 * ItemCurrency template, which Currency.currencyItem uses to resolve non-custom types. It also
 * turns derived currency items into instances of their base currency, and opens a not-enough
 * dialog and a cash shop filtered by currency type or predicate. It plays increase and decrease
 * sounds for Gold and CC. An editor button prints a table of time-to-currency values.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using NorneFen;
using System;
using NorneFen.UI;
using NorneFen.Network;
using NorneFen.FX;

namespace TORRILIO
{
    public class CurrencyManager : ManagerBase<CurrencyManager>
    {
        /// <summary>
        /// Passed to SoundManager.PlaySound as the sound type for every currency sound.
        /// </summary>
        [SoundType() ]
        public string currencySoundType;
        public AudioClip audioGoldInc;
        public AudioClip audioGoldDec;
        public AudioClip audioCCInc;
        public AudioClip audioCCDec;

        /// <summary>
        /// Set at the start of SetupCurrency, before the lookup is filled.
        /// </summary>
        bool mSetupCurrency = false;
        public bool isSetupCurrency
        {
            get
            {
                return this.mSetupCurrency;
            }
        }

        [EditorButton("TestTimeToCurrency")]
        public bool testTimeToCurrency;

        [TextArea(10, 30)]
        public string testResult;
        /// <summary>
        /// Writes one line per whole hour, from 1 to 47, into testResult.
        /// </summary>
        public void TestTimeToCurrency()
        {
            testResult = string.Empty;
            for (int i=1; i<48; i++)
            {
                testResult += string.Format("{0} Hour : {1}\n", i, timeToCurrency.HourToCurrency(i));
            }
        }

        [Serializable]
        public class CurrencyTime : Currency
        {
            public float minutes = 120;
            public AnimationCurve currencyCurve = AnimationCurve.Linear(0, 0, 1, 1);

            public int MinToCurrency(float minutes)
            {
                float count = (((float)minutes) / this.minutes) * this.scaledCurrencyCount;

                if (minutes < this.minutes)
                {
                    count = Mathf.LerpUnclamped(0, this.scaledCurrencyCount, this.currencyCurve.Evaluate(((float)minutes) / this.minutes));
                }
                else
                {
                    count = this.scaledCurrencyCount * this.currencyCurve.Evaluate(1) + (((float)minutes) / this.minutes - 1) * this.scaledCurrencyCount;
                }

                return Mathf.CeilToInt(count);
            }

            public int HourToCurrency(float hours)
            {
                return MinToCurrency(hours * 60);
            }
        }
        public CurrencyTime timeToCurrency = new CurrencyTime();

        [NonSerialized]
        public Dictionary<CurrencyType, ItemCurrency> currencyItems = new Dictionary<CurrencyType, ItemCurrency>();

        public override void OnPostAwake()
        {
            base.OnPostAwake();

            SetupCurrency();
        }

        public ItemCurrency GetCurrencyItem(CurrencyType currencyType)
        {
            ItemCurrency currencyItem;
            if (!currencyItems.TryGetValue(currencyType, out currencyItem))
                return null;

            return currencyItem;
        }

        /// <summary>
        /// Runs PreSetup on every currency template before any Setup call, so Setup can rely on
        /// other templates having been pre-setup. The lookup is filled during the second pass.
        /// </summary>
        public void SetupCurrency()
        {
            this.mSetupCurrency = true;
            for (int i=0; i< ItemManager.instance.templatePrefabs.Count; i++)
            {
                Item item = ItemManager.instance.templatePrefabs[i] as Item;
                ItemCurrency currencyItem = item as ItemCurrency;
                if (currencyItem)
                    currencyItem.PreSetup();
            }

            for (int i = 0; i < ItemManager.instance.templatePrefabs.Count; i++)
            {
                Item item = ItemManager.instance.templatePrefabs[i] as Item;
                ItemCurrency currencyItem = item as ItemCurrency;
                if (currencyItem)
                {
                    currencyItem.Setup();

                    if (currencyItem.baseItem == null)
                        this.currencyItems.Add(currencyItem.currencyType, currencyItem);
                }
            }
        }

        /// <summary>
        /// Returns the item itself when it is not a currency or is already a root. Otherwise it
        /// creates a new base instance with a fresh Guid and count itemCount * baseItemScale; for
        /// example, 3 items at scale 100 become 300. It deletes the source's network data and logs
        /// both sides, so callers must use the returned item.
        /// </summary>
        public Item ToBaseCurrency(Item item)
        {
            ItemCurrency currencyItem = item as ItemCurrency;
            if (currencyItem == null || currencyItem.baseItem == null)
                return item;

            int toCount = currencyItem.itemCount * currencyItem.baseItemScale;
            Guid toItemId = currencyItem.baseItem.templateId;

            var toItem = ItemManager.instance.CreateInstance(toItemId, Guid.NewGuid()) as ItemCurrency;
            currencyItem.DeleteNetworkData(true, item.owner, NetworkSystemLogLevel.Information, "ToBaseCurrency.Source", string.Empty, "Result", toItem.debugInfo);
            if (toItem.useSystemLog)
                toItem.AddSystemLog(NetworkSystemLogLevel.Information, "ToBaseCurrency.Result", string.Empty, "Source", currencyItem.debugInfo);

            toItem.itemCount = toCount;
            toItem.SetupItem();
            return toItem;
        }

        /// <summary>
        /// Replaces each array entry in place with its base-currency form.
        /// </summary>
        public void ToBaseCurrency(Item[] itemInstances)
        {
            for (int i=0; i<itemInstances.Length; i++)
            {
                itemInstances[i] = ToBaseCurrency(itemInstances[i]);
            }
        }

        /// <summary>
        /// Does nothing for custom items or for a currency with no resolved item. The currency is
        /// stored as userData so the Buy handler can retrieve it.
        /// </summary>
        public void PlayNotEnoughCurrency(Currency currency)
        {
            if (currency.currencyType == CurrencyType.CustomItem)
                return;

            Item currencyItem = currency.currencyItem;
            if (currencyItem == null)
                return;

            UIDlgCommon dlg = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
            dlg.title = LocalizationManager.instance.Format("Dialog/NotEnoughCurrency/Title", currencyItem.displayName);
            dlg.text = LocalizationManager.instance.Format("Dialog/NotEnoughCurrency/Content", currencyItem.displayName);
            dlg.userData = currency;
            dlg.AddLabelButton("Button/Buy", false, OnClickBuyCurrency);
            dlg.AddLabelButton("Button/Cancel", true);
        }

        /// <summary>
        /// Reads userData before closing the dialog.
        /// </summary>
        protected virtual void OnClickBuyCurrency(DialogBase dlg, object arg)
        {
            Currency currency = dlg.userData as Currency;

            dlg.CloseDialog();

            this.PlayBuyCurrency(currency);
        }

        public void PlayBuyCurrency(Currency currency)
        {
            var dlg = this.OpenCurrencyShop(null, currency.currencyType);
            dlg.userData = currency;
        }

        /// <summary>
        /// Calls on a non-singleton instance are forwarded to the singleton. If currency types are
        /// given, only ItemCurrency items of those types pass and inInShop is ignored. With no
        /// types, inInShop decides, or every item passes when it is null.
        /// </summary>
        public UIDlgItemShop OpenCurrencyShop(Func<Item, bool> inInShop = null, params CurrencyType[] currencyTypes)
        {
            if (instance != this)
                return instance.OpenCurrencyShop(inInShop, currencyTypes);

            HashSet<CurrencyType> currencyTypeSet = new HashSet<CurrencyType>(currencyTypes);

            UIDlgItemShop dlg = DialogManager.instance.OpenDialog<UIDlgItemShop>("Shop");
            dlg.SetupShop(0, ItemShop.Cash, (Item item) =>
            {
                ItemCurrency currencyItem = item as ItemCurrency;
                if (currencyTypeSet.Count > 0)
                    return currencyItem != null && currencyTypeSet.Contains(currencyItem.currencyType);

                if (inInShop != null)
                    if (!inInShop(item))
                        return false;
                
                return true;
            });

            return dlg;
        }

        /// <summary>
        /// Only Gold and CC have clips; other types, a missing SoundManager or an unassigned clip
        /// stay silent.
        /// </summary>
        public void PlayCurrencySound(CurrencyType currencyType, bool increase)
        {
            AudioClip audioClip = null;
            switch (currencyType)
            {
                case CurrencyType.Gold:
                    audioClip = increase ? this.audioGoldInc : this.audioGoldDec;
                    break;
                case CurrencyType.CC:
                    audioClip = increase ? this.audioCCInc : this.audioCCDec;
                    break;
            }

            if (SoundManager.instance && audioClip)
                SoundManager.instance.PlaySound(audioClip, this.currencySoundType, 1, 1, false, 0, 0, null, SoundManager.SoundAttachType.TargetAttach);
        }

        /// <summary>
        /// Passes no types and no predicate, so every item in the Cash shop is listed.
        /// </summary>
        [DataFunction()]
        public void OnClickCurrencyShop()
        {
            this.OpenCurrencyShop(null);
        }
        [DataFunction()]
        public void OnClickGoldShop()
        {
            this.OpenCurrencyShop(null, CurrencyType.Gold);
        }
        [DataFunction()]
        public void OnClickCashShop()
        {
            this.OpenCurrencyShop(null, CurrencyType.CC);
        }

        /// <summary>
        /// Passes only a predicate, so the shop lists ticket items of any kind.
        /// </summary>
        [DataFunction()]
        public void OnClickEntraceTicketShop()
        {
            this.OpenCurrencyShop((Item item) =>
            {
                if (item is ItemTicket)
                    return true;

                return false;

            });
        }

    }
}
