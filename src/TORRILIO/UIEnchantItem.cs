/*
 * Drives an enchanting panel with three item slots (source, scroll and optional extra ingredient),
 * whose UI widgets are created in Awake and destroyed in OnDestroy. SetSourceItem, SetScrollItem,
 * SetOptionItem and slot clicks all lead into RefreshEnchantSlots, which enforces slot rules and
 * recomputes rates, cost and need counts through RefreshRates. It then builds the stat comparison
 * and option tables in shared static StringBuilders and pushes the observable fields to bound UI
 * with UpdateData. OnClickEnchant starts the ProcessEnchant coroutine, which plays effects, calls
 * the item's EnchantItem while data updates are paused under the "EnchantItem" key, shows the
 * result and then clears used-up slots. isEnchanting blocks the public setters and slot clicks
 * while a run is in progress.
 */
using NorneFen;
using NorneFen.FX;
using NorneFen.GDK;
using NorneFen.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TORRILIO
{
	public class UIEnchantItem : DataContainer
	{
		/// <summary>
		/// Receives OnEnchant after each attempt that EnchantItem reports as tried, once the slots
		/// have been refreshed.
		/// </summary>
		public IUIEnchantItemContainer container;
		/// <summary>
		/// When true, RefreshEnchantSlots also empties the option slot once there is no source; the
		/// scroll slot is emptied then in any case.
		/// </summary>
		public bool resetSlotsWhenNoSource;
		/// <summary>
		/// When true, ProcessEnchant clears the scroll slot after an attempt if the bag has none of
		/// that scroll left.
		/// </summary>
		public bool resetScrollWhenNotExist = true;
		public UIBtnOpenHelp helpButton;
		public Animation animSuccess;
		public Animation animFailure;
		public Button buttonEnchant;
		/// <summary>
		/// Seconds waited at the end of ProcessShowResult; ProcessEnchant yields on that routine,
		/// so this delays the point where enchanting is enabled again.
		/// </summary>
		public float enchantButtonDisableTime = 0.5f;
		public Transform sourceSlotParent;
		public Transform scrollSlotParent;
		public Transform optionSlotParent;
		public Transform resultTransform;
		/// <summary>
		/// Raised by OnClickSlot with this panel and the clicked slot, before the slots are
		/// refreshed, so listeners decide what a click does.
		/// </summary>
		public EventDelegates2<UIEnchantItem, UITemplateRef> onClickSlot = new EventDelegates2<UIEnchantItem, UITemplateRef>();
		/// <summary>
		/// Template type names passed to UIManager.InstantiateUiTemplate in Awake; the scroll and
		/// option slots share the ingredient template.
		/// </summary>
		public string uiSourceItemType = "Item.Common";
		public string uiIngredientItemType = "Item.Count";
		/// <summary>
		/// Localization keys shown as popup messages; an empty key suppresses that popup.
		/// </summary>
		[Localization]
		public string alreadyFullRate = "Dialog/EnchantItem/Message/Warn.AreadyFullRate";
		[Localization]
		public string uselessOptionItem = "Dialog/EnchantItem/Message/Warn.UselessOption";
		[Localization]
		public string notEnoughCurrencyMessage = "Dialog/EnchantItem/Message/NotEnoughCurrency";
		[SoundType]
		public string resultSoundType;
		/// <summary>
		/// The three failure clips are chosen by enchant-number tier in ProcessEnchant; success
		/// uses resultSoundSuccess.
		/// </summary>
		public AudioClip resultSoundSuccess;
		public AudioClip resultSoundFailureRetry;
		public AudioClip resultSoundFailureFixed;
		public AudioClip resultSoundFailureDestroy;
		public FXSet fxSourceItem;
		public FXSet fxScrollItem;
		public FXSet fxOptionItem;
		public FXSet fxResultEnchant;
		/// <summary>
		/// Waits in seconds: after the slot effects play, after the success effect, and before the
		/// failure animation.
		/// </summary>
		public float fxItemTime = 1f;
		public float fxResultSuccessTime = 1.4f;
		public float fxResultFailureTime = 0.4f;
		[NonSerialized]
		public UIItem uiSourceSlot;
		[NonSerialized]
		public UIItem uiScrollSlot;
		[NonSerialized]
		public UIItem uiOptionSlot;
		[NonSerialized]
		[DataObservable]
		public int scrollItemCount;
		[NonSerialized]
		[DataObservable]
		public int optionItemCount;
		/// <summary>
		/// Holds "(recoveryCount/1)" for fixed items or "(enchantCount/maxEnchantCount)", for
		/// example "(3/10)", and is empty when there is no source or no max count.
		/// </summary>
		[DataObservable]
		public string displayEnchantCount;
		[NonSerialized]
		[DataObservable]
		public bool canBeFixed;
		[NonSerialized]
		[DataObservable]
		public bool canBeDestroyed;
		/// <summary>
		/// Set only by RefreshRates from GetEnchantRate; addSuccessRate is the part the ingredients
		/// add beyond the base, for example base 0.6 and total 0.75 give an added 0.15.
		/// </summary>
		[NonSerialized]
		[DataObservable]
		public float totalSuccessRate;
		[NonSerialized]
		[DataObservable]
		public float baseSuccessRate;
		[NonSerialized]
		[DataObservable]
		public float addSuccessRate;
		[NonSerialized]
		[DataObservable]
		public string diffFactorNames = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string currentFactorValues = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string resultFactorValues = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string optionFactorNames = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string optionFactorRates = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string optionFactorValues = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string optionFactorNames1 = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string optionFactorNames2 = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string optionFactorValues1 = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string optionFactorValues2 = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string resultItemName = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string lastEnchantedOptionFactor = string.Empty;
		[NonSerialized]
		[DataObservable]
		public string lastEnchantedOptionValue = string.Empty;
		/// <summary>
		/// Row in the option table whose factor matches lastEnchantedFactor, or -1 when no row
		/// matches.
		/// </summary>
		[NonSerialized]
		[DataObservable]
		public int lastEnchantedOptionIndex = -1;
		[NonSerialized]
		public Factor lastEnchantedFactor;
		/// <summary>
		/// Raw flag written by the canEnchantItem setter; the getter adds the slot, count, cost and
		/// rate checks on top of it.
		/// </summary>
		private bool mCanEnchantItem;
		/// <summary>
		/// Reused by the enchantCost getter, which resets and refills it on every read, so a held
		/// reference changes on the next read.
		/// </summary>
		private Currency mEnchantCost = new Currency();
		/// <summary>
		/// Mirrors totalSuccessRate; OnClickEnchant refuses to start while it is zero.
		/// </summary>
		[NonSerialized]
		public float enchantRate;
		private bool mIsEnchanting;
		private bool mShowAvaliableOptions;
		/// <summary>
		/// Handle of the running enchant coroutine, so OnClickEnchant can stop an earlier run
		/// before starting another.
		/// </summary>
		private Coroutine mEnchantCoroutine;
		/// <summary>
		/// Inspector buttons that call the Test methods below by name.
		/// </summary>
		[EditorButton("TestAddLevel", "", "", false, 0f, true, true)]
		public bool testAddLevel;
		[EditorButton("TestSubLevel", "", "", false, 0f, true, true)]
		public bool testSubLevel;
		[EditorButton("TestEnchant", "", "", false, 0f, true, true)]
		public bool testEnchant;
		[EditorButton("TestResult", "", "", false, 0f, true, true)]
		public bool testResult;
		/// <summary>
		/// The value lives in the slot widget, so uiSourceSlot must exist (it is created in Awake)
		/// before any read; the setter ignores an unchanged value, mirrors the item to the help
		/// button and notifies bindings.
		/// </summary>
		[DataObservable]
		public Item sourceItem
		{
			get
			{
				return this.uiSourceSlot.item;
			}
			set
			{
				if (this.uiSourceSlot.item == value)
				{
					return;
				}
				this.uiSourceSlot.item = value;
				if (this.helpButton)
				{
					this.helpButton.item = value;
				}
				this.UpdateData("sourceItem", value);
			}
		}

		[DataObservable]
		public Item scrollItem
		{
			get
			{
				return this.uiScrollSlot.item;
			}
			set
			{
				if (this.uiScrollSlot.item == value)
				{
					return;
				}
				this.uiScrollSlot.item = value;
				this.UpdateData("scrollItem", value);
			}
		}

		[DataObservable]
		public Item optionItem
		{
			get
			{
				return this.uiOptionSlot.item;
			}
			set
			{
				if (this.uiOptionSlot.item == value)
				{
					return;
				}
				this.uiOptionSlot.item = value;
				this.UpdateData("optionItem", value);
			}
		}

		/// <summary>
		/// True only when a source is present and its enchant is fixed.
		/// </summary>
		[DataObservable]
		public bool isUnfix
		{
			get
			{
				return this.sourceItem && this.sourceItem.isFixedEnchant;
			}
		}

		[DataObservable]
		public bool canEnchantItem
		{
			// Needs the raw flag, a source and a scroll, enough of the option item if one is set,
			// enough currency when the cost is valid, a positive rate and enough scrolls in the
			// bag; any miss yields false.
			get
			{
				if (!this.mCanEnchantItem || !this.sourceItem || !this.scrollItem)
				{
					return false;
				}
				if (this.optionItem && this.uiOptionSlot.itemCountInBag < this.uiOptionSlot.needCount)
				{
					return false;
				}
				Currency canSpendableItem = this.enchantCost;
				if (canSpendableItem.isValid && !Currency.HasEnough(this.sourceItem.owner, canSpendableItem, 1))
				{
					return false;
				}
				return this.totalSuccessRate > 0 && this.uiScrollSlot.itemCountInBag >= this.uiScrollSlot.needCount;
			}
			set
			{
				// Stores the raw flag but publishes the combined getter result, so setting true
				// can still show the button disabled.
				this.mCanEnchantItem = value;
				this.UpdateData("canEnchantItem", this.canEnchantItem);
			}
		}

		[DataObservable]
		public Currency enchantCost
		{
			// Recomputed from the current source, scroll and option on every read; with no source
			// it stays in its reset state.
			get
			{
				this.mEnchantCost.Reset();
				if (this.sourceItem)
				{
					this.mEnchantCost.CopyFrom(this.sourceItem.GetEnchantCost(this.scrollItem, this.optionItem));
				}
				return this.mEnchantCost;
			}
		}

		[DataObservable]
		public bool isEnchanting
		{
			get
			{
				return this.mIsEnchanting;
			}
			set
			{
				this.CheckUpdateData<bool>("isEnchanting", ref this.mIsEnchanting, value);
			}
		}

		[DataObservable]
		public bool showAvailableOptions
		{
			get
			{
				return this.mShowAvaliableOptions;
			}
			set
			{
				this.CheckUpdateData<bool>("showAvailableOptions", ref this.mShowAvaliableOptions, value);
			}
		}

		/// <summary>
		/// Editor test hook that changes the source's level and count directly, bounded by 0 and
		/// maxEnchantLevel, and then recalculates rates without calling EnchantItem.
		/// </summary>
		public void TestAddLevel()
		{
			if (this.sourceItem && this.sourceItem.enchantLevel < this.sourceItem.maxEnchantLevel)
			{
				this.sourceItem.enchantCount++;
				this.sourceItem.enchantLevel++;
			}
			this.RefreshRates();
			this.UpdateData();
		}

		public void TestSubLevel()
		{
			if (this.sourceItem && this.sourceItem.enchantLevel > 0)
			{
				this.sourceItem.enchantCount--;
				this.sourceItem.enchantLevel--;
			}
			this.RefreshRates();
			this.UpdateData();
		}

		public void TestEnchant()
		{
			// Runs the enchant flow in test mode: there is no cost check, no failure sound and no
			// EnchantItem call, and success is a 70% random roll.
			base.StartCoroutine(this.ProcessEnchant(true));
		}

		public void TestResult()
		{
			// Plays only the result display, with a 70% chance of the success branch.
			base.StartCoroutine(this.ProcessShowResult(UnityEngine.Random.Range(0f, 1f) < 0.7f));
		}

		protected virtual void Awake()
		{
			// Both result animations start hidden before any enchant has run.
			this.HideResult();
			this.uiSourceSlot = UIManager.instance.InstantiateUiTemplate<UIItem>(this.uiSourceItemType, this.sourceSlotParent);
			this.uiScrollSlot = UIManager.instance.InstantiateUiTemplate<UIItem>(this.uiIngredientItemType, this.scrollSlotParent);
			this.uiOptionSlot = UIManager.instance.InstantiateUiTemplate<UIItem>(this.uiIngredientItemType, this.optionSlotParent);
			if (this.uiSourceSlot)
			{
				this.uiSourceSlot.onClickTemplate.Add(new Action<UITemplateRef>(this.OnClickSlot));
			}
			if (this.uiScrollSlot)
			{
				// The ingredient slots count items in this bag, which gives the itemCountInBag
				// values compared against needCount in canEnchantItem.
				this.uiScrollSlot.itemBag = D.selfCharacter.itemInventory;
				this.uiScrollSlot.onClickTemplate.Add(new Action<UITemplateRef>(this.OnClickSlot));
			}
			if (this.uiOptionSlot)
			{
				this.uiOptionSlot.itemBag = D.selfCharacter.itemInventory;
				this.uiOptionSlot.onClickTemplate.Add(new Action<UITemplateRef>(this.OnClickSlot));
			}
		}

		protected virtual void OnDestroy()
		{
			if (this.uiSourceSlot)
			{
				// A new delegate built from the same target and method compares equal, so Remove
				// detaches the handler added in Awake.
				this.uiSourceSlot.onClickTemplate.Remove(new Action<UITemplateRef>(this.OnClickSlot));
				UIManager.Destroy(this.uiSourceSlot.gameObject);
				this.uiSourceSlot = null;
			}
			if (this.uiScrollSlot)
			{
				this.uiScrollSlot.onClickTemplate.Remove(new Action<UITemplateRef>(this.OnClickSlot));
				UIManager.Destroy(this.uiScrollSlot.gameObject);
				this.uiScrollSlot = null;
			}
			if (this.uiOptionSlot)
			{
				this.uiOptionSlot.onClickTemplate.Remove(new Action<UITemplateRef>(this.OnClickSlot));
				UIManager.Destroy(this.uiOptionSlot.gameObject);
				this.uiOptionSlot = null;
			}
			// Lifts the pause ProcessEnchant sets, so data updates stay enabled if the panel is
			// destroyed during a run.
			if (DataManager.instance)
			{
				DataManager.instance.ResumeUpdateData("EnchantItem");
			}
		}

		/// <summary>
		/// Equality check against each slot's item; the scroll and option slots hold templates,
		/// because the setters store item.template.
		/// </summary>
		public bool IsInSlot(Item item)
		{
			return this.sourceItem == item || this.scrollItem == item || this.optionItem == item;
		}

		/// <summary>
		/// Does nothing until the self character exists; otherwise it runs a full validated slot
		/// refresh.
		/// </summary>
		public virtual void Setup()
		{
			if (!D.selfCharacter)
			{
				return;
			}
			this.RefreshEnchantSlots(true);
		}

		/// <summary>
		/// Resets every derived value first, so with no source all rates, flags and counts stay
		/// zero.
		/// </summary>
		public void RefreshRates()
		{
			this.totalSuccessRate = 0f;
			this.baseSuccessRate = 0f;
			this.addSuccessRate = 0f;
			this.scrollItemCount = 0;
			this.optionItemCount = 0;
			this.canBeFixed = false;
			this.canBeDestroyed = false;
			this.enchantRate = 0f;
			if (this.sourceItem)
			{
				if (this.scrollItem)
				{
					// Rates are computed only when a scroll is present; the list passes the scroll
					// first, then the option if any.
					List<Item> list = new List<Item>();
					if (this.scrollItem)
					{
						list.Add(this.scrollItem);
					}
					if (this.optionItem)
					{
						list.Add(this.optionItem);
					}
					float num;
					float num2;
					if (this.sourceItem.GetEnchantRate(list, out num, out num2, false))
					{
						this.totalSuccessRate = num2;
						this.baseSuccessRate = num;
						this.addSuccessRate = num2 - num;
						this.enchantRate = num2;
					}
				}
				// Tiers by enchantNumber: with minFixed 5 and minDestructive 10, a value of 7 sets
				// canBeFixed, 12 sets canBeDestroyed and 4 sets neither; an item already fixed
				// sets neither flag.
				if (this.sourceItem.enchantNumber >= this.sourceItem.minDestructiveEnchantNumber)
				{
					this.canBeDestroyed = !this.sourceItem.isFixedEnchant;
				}
				else if (this.sourceItem.enchantNumber >= this.sourceItem.minFixedEnchantNumber)
				{
					this.canBeFixed = !this.sourceItem.isFixedEnchant;
				}
			}
			// Need counts come from each ingredient's spend count for this source, and are 0 when
			// its slot is empty.
			this.uiScrollSlot.needCount = (this.scrollItem ? this.scrollItem.ingredientInfo.GetEnchantSpendCount(this.sourceItem) : 0);
			this.uiOptionSlot.needCount = (this.optionItem ? this.optionItem.ingredientInfo.GetEnchantSpendCount(this.sourceItem) : 0);
			// Writes the raw flag so the setter republishes the combined enable state after the
			// new rates.
			this.canEnchantItem = true;
			if (!this.sourceItem)
			{
				this.displayEnchantCount = string.Empty;
			}
			else if (this.sourceItem.isFixedEnchant)
			{
				this.displayEnchantCount = StringBuilderExtensions.Concat(new string[]
				{
					"(",
					this.sourceItem.recoveryCount.ToString(),
					"/",
					1.ToString(),
					")"
				});
			}
			else if (this.sourceItem.maxEnchantCount > 0)
			{
				this.displayEnchantCount = StringBuilderExtensions.Concat(new string[]
				{
					"(",
					this.sourceItem.enchantCount.ToString(),
					"/",
					this.sourceItem.maxEnchantCount.ToString(),
					")"
				});
			}
			else
			{
				this.displayEnchantCount = string.Empty;
			}
			this.UpdateData();
		}

		private void ResetLastEnchantedFactor()
		{
			this.lastEnchantedOptionFactor = string.Empty;
			this.lastEnchantedOptionValue = string.Empty;
			this.lastEnchantedFactor = Factor.None;
			this.UpdateData("lastEnchantedOptionFactor", this.lastEnchantedOptionFactor);
			this.UpdateData("lastEnchantedOptionValue", this.lastEnchantedOptionValue);
		}

		private void MakeDiffString()
		{
			// Clears the shared builders, lets both helpers append row-aligned lines for names,
			// current values and results, then copies them into the observable strings.
			UIEnchantItem.sbNames.Length = 0;
			UIEnchantItem.sbCurrent.Length = 0;
			UIEnchantItem.sbResult.Length = 0;
			if (this.sourceItem)
			{
				this.MakeDiffFactors();
				this.MakeDiffSceneOptions();
			}
			this.diffFactorNames = UIEnchantItem.sbNames.ToString();
			this.currentFactorValues = UIEnchantItem.sbCurrent.ToString();
			this.resultFactorValues = UIEnchantItem.sbResult.ToString();
		}

		private void MakeDiffFactors()
		{
			// For each factor with a nonzero enchant diff, adds its localized name, its current
			// value and the new value followed by the delta in parentheses; for example, current
			// 100 and diff 15 give 100 in the current column and 115(15) in the result column.
			ItemEnchantFactor enchantFactorDiff = this.sourceItem.GetEnchantFactorDiff();
			if (enchantFactorDiff == null)
			{
				return;
			}
			int i = 0;
			while (i < enchantFactorDiff.enumNames.Length)
			{
				if (enchantFactorDiff.HasValue(i))
				{
					float value = enchantFactorDiff.GetValue(i);
					if (value != 0f)
					{
						Factor factor = (Factor)enchantFactorDiff.enumValues.GetValue(i);
						float value2 = this.sourceItem.itemFactorContainer.GetValue(factor);
						// A newline is added before every row except the first, so the columns
						// have no leading blank line and stay aligned.
						if (UIEnchantItem.sbNames.Length > 0)
						{
							UIEnchantItem.sbNames.Append("\n");
							UIEnchantItem.sbCurrent.Append("\n");
							UIEnchantItem.sbResult.Append("\n");
						}
						UIEnchantItem.sbNames.Append(LocalizationManager.instance.Get("Stats/" + enchantFactorDiff.enumNames[i]));
						FactorManager.GetFactorValue(UIEnchantItem.sbCurrent, factor, value2, false);
						FactorManager.GetFactorValue(UIEnchantItem.sbResult, factor, value2 + value, false);
						UIEnchantItem.sbResult.Append("(");
						FactorManager.GetFactorValue(UIEnchantItem.sbResult, factor, value, true);
						UIEnchantItem.sbResult.Append(")");
					}
				}
				i++;
			}
		}

		private void MakeDiffSceneOptions()
		{
			ItemEquipment itemEquipment = this.sourceItem as ItemEquipment;
			if (!itemEquipment)
			{
				return;
			}
			// Target enchant number is one step ahead unless the enchant is fixed: enchantNumber 3
			// gives 4 if not fixed and 3 if fixed; the section is skipped when the target is 0 or
			// above maxEnchantNumber.
			int num = itemEquipment.enchantNumber + (itemEquipment.isFixedEnchant ? 0 : 1);
			if (num <= 0 || num > itemEquipment.maxEnchantNumber)
			{
				return;
			}
			foreach (ItemSceneOption current in itemEquipment.itemSceneOptionsList)
			{
				if (UIEnchantItem.sbNames.Length > 0)
				{
					UIEnchantItem.sbNames.Append("\n");
					UIEnchantItem.sbCurrent.Append("\n");
					UIEnchantItem.sbResult.Append("\n");
				}
				string optionStringHeader = current.optionStringHeader;
				// A header may span several lines, so the value columns get that many minus one
				// extra newlines to keep rows aligned.
				int stringLine = ItemInfo.GetStringLine(optionStringHeader);
				UIEnchantItem.sbNames.Append(optionStringHeader);
				for (int i = 0; i < stringLine - 1; i++)
				{
					UIEnchantItem.sbCurrent.Append("\n");
					UIEnchantItem.sbResult.Append("\n");
				}
				// Diff rows are built like MakeDiffFactors but against this scene option's own
				// values, for the step from the current number to the target.
				ItemOptionContainer optionDiff = current.GetOptionDiff(itemEquipment.enchantNumber, num);
				int j = 0;
				while (j < optionDiff.enumNames.Length)
				{
					if (optionDiff.HasValue(j))
					{
						float value = optionDiff.GetValue(j);
						if (value != 0f)
						{
							Factor factor = (Factor)optionDiff.enumValues.GetValue(j);
							float value2 = current.itemOptions.GetValue(factor);
							if (UIEnchantItem.sbNames.Length > 0)
							{
								UIEnchantItem.sbNames.Append("\n");
								UIEnchantItem.sbCurrent.Append("\n");
								UIEnchantItem.sbResult.Append("\n");
							}
							UIEnchantItem.sbNames.Append(LocalizationManager.instance.Get("Stats/" + optionDiff.enumNames[j]));
							FactorManager.GetFactorValue(UIEnchantItem.sbCurrent, factor, value2, false);
							FactorManager.GetFactorValue(UIEnchantItem.sbResult, factor, value2 + value, false);
							UIEnchantItem.sbResult.Append("(");
							FactorManager.GetFactorValue(UIEnchantItem.sbResult, factor, value, true);
							UIEnchantItem.sbResult.Append(")");
						}
					}
					j++;
				}
			}
		}

		private void MakeOptionString()
		{
			// Builds the table of options an enchant can roll for the source's grade and enchant
			// number; an item that is not equipment, or has no spawner, leaves all strings empty.
			UIEnchantItem.sbNames.Length = 0;
			UIEnchantItem.sbRate.Length = 0;
			UIEnchantItem.sbCurrent.Length = 0;
			UIEnchantItem.sbResult.Length = 0;
			UIEnchantItem.sbNames1.Length = 0;
			UIEnchantItem.sbNames2.Length = 0;
			UIEnchantItem.sbCurrent1.Length = 0;
			UIEnchantItem.sbCurrent2.Length = 0;
			this.lastEnchantedOptionIndex = -1;
			ItemEquipment itemEquipment = this.sourceItem as ItemEquipment;
			if (itemEquipment && itemEquipment.enchantOptionSpanwer)
			{
				FactorRates factorRates = itemEquipment.enchantOptionSpanwer.GetFactorRates(this.sourceItem.itemGrade, this.sourceItem.enchantNumber);
				if (factorRates != null)
				{
					// Each chance is the factor's share of the summed rates, so spawnRate 30 out
					// of a total of 120 shows as 25%.
					float num = ObjectSpawnerHelper.CalcTotalRate(factorRates);
					for (int i = 0; i < factorRates.spawnDataList.Count; i++)
					{
						// Rows are also dealt alternately into two columns, even indexes to the
						// first and odd to the second, together with the item's current value of
						// that factor.
						StringBuilder stringBuilder = (i % 2 == 0) ? UIEnchantItem.sbNames1 : UIEnchantItem.sbNames2;
						StringBuilder stringBuilder2 = (i % 2 == 0) ? UIEnchantItem.sbCurrent1 : UIEnchantItem.sbCurrent2;
						FactorRate factorRate = factorRates.spawnDataList[i];
						float num2;
						float num3;
						itemEquipment.enchantOptionSpanwer.GetMinMax(factorRate.factor, out num2, out num3);
						UIEnchantItem.sbNames.Append(LocalizationManager.instance.Get("Stats/" + factorRate.factor)).Append("\n");
						UIEnchantItem.sbRate.Append((factorRate.spawnRate / num).ToString("0.###%"));
						UIEnchantItem.sbRate.Append("\n");
						// A single value is shown when min equals max; otherwise the range is
						// written as "min ~ max".
						if (num2 == num3)
						{
							FactorManager.GetFactorValue(UIEnchantItem.sbResult, factorRate.factor, num2, false);
						}
						else
						{
							FactorManager.GetFactorValue(UIEnchantItem.sbResult, factorRate.factor, num2, false);
							UIEnchantItem.sbResult.Append(" ~ ");
							FactorManager.GetFactorValue(UIEnchantItem.sbResult, factorRate.factor, num3, false);
						}
						UIEnchantItem.sbResult.Append("\n");
						stringBuilder.Append(LocalizationManager.instance.Get("Stats/" + factorRate.factor)).Append("\n");
						// A None factor still gets a name row, but its current-value line is left
						// blank.
						if (factorRate.factor != Factor.None)
						{
							FactorManager.GetFactorValue(stringBuilder2, factorRate.factor, itemEquipment.itemOptions.GetValue(factorRate.factor), false);
						}
						stringBuilder2.Append("\n");
						if (this.lastEnchantedFactor == factorRate.factor)
						{
							this.lastEnchantedOptionIndex = i;
						}
					}
				}
			}
			this.optionFactorNames = UIEnchantItem.sbNames.ToString();
			this.optionFactorRates = UIEnchantItem.sbRate.ToString();
			this.optionFactorValues = UIEnchantItem.sbResult.ToString();
			this.optionFactorNames1 = UIEnchantItem.sbNames1.ToString();
			this.optionFactorNames2 = UIEnchantItem.sbNames2.ToString();
			this.optionFactorValues1 = UIEnchantItem.sbCurrent1.ToString();
			this.optionFactorValues2 = UIEnchantItem.sbCurrent2.ToString();
		}

		public virtual bool IsInList(Item item, bool asSource, bool asIngredient)
		{
			// Filters items for the item list: pets and the two doll ingredient types are never
			// listed, and enchantable or unfixable items are accepted as sources.
			if (!item)
			{
				return false;
			}
			if (item is ItemPet || item.ingredientInfo.ingredientType == ItemIngredientType.DollPart || item.ingredientInfo.ingredientType == ItemIngredientType.DollScroll)
			{
				return false;
			}
			if (asSource && item.isEnchantableOrUnfixable)
			{
				return true;
			}
			if (!asIngredient)
			{
				return false;
			}
			if (this.sourceItem)
			{
				bool flag;
				// Side effect: a fitting scroll that CanBeScrollItem marks for selection is put
				// into the scroll slot at once and the slots are refreshed.
				if (this.CanBeScrollItem(item, out flag))
				{
					if (flag)
					{
						this.scrollItem = item.template;
						this.RefreshEnchantSlots(true);
					}
					return true;
				}
				return this.CanBeOptionItem(item);
			}
			else
			{
				// With no source yet, any scroll is listed as an ingredient.
				return item.ingredientInfo.isScroll;
			}
		}

		/// <summary>
		/// Returns true for any scroll that can enchant the source, and select reports whether to
		/// auto-pick it; sourceItem must be set, as both callers check first.
		/// </summary>
		public bool CanBeScrollItem(Item item, out bool select)
		{
			select = false;
			if (!item.ingredientInfo.isScroll)
			{
				return false;
			}
			ItemEnchantIngredient itemEnchantIngredient;
			if (!item.ingredientInfo.CanEnchantItem(this.sourceItem, out itemEnchantIngredient))
			{
				return false;
			}
			// An empty slot takes a scroll of the source's grade or of grade None; a filled slot
			// takes the same template, or a grade-matched scroll in place of a grade-None one.
			// Other cases log and leave select false.
			if (!this.scrollItem)
			{
				if (item.itemGrade == this.sourceItem.itemGrade || item.itemGrade == ItemGrade.None)
				{
					select = true;
				}
				else
				{
					LogMon.Log("CANBESCROLLITEM (" + item.templateName + ") : 1", null);
				}
			}
			else if (this.scrollItem.templateId == item.templateId)
			{
				select = true;
			}
			else if (item.itemGrade == this.sourceItem.itemGrade && this.scrollItem.itemGrade == ItemGrade.None)
			{
				select = true;
			}
			else
			{
				LogMon.Log("CANBESCROLLITEM (" + item.templateName + ") : 2", null);
			}
			return true;
		}

		public bool CanBeOptionItem(Item item)
		{
			// Only optional ingredients that can enchant the source qualify; rate is not checked
			// here.
			if (!item.ingredientInfo.isOptional)
			{
				return false;
			}
			ItemEnchantIngredient itemEnchantIngredient;
			return item.ingredientInfo.CanEnchantItem(this.sourceItem, out itemEnchantIngredient);
		}

		/// <summary>
		/// After the new source is set, a scroll that cannot enchant it is dropped and a
		/// replacement is picked from the owner's inventory; an option that cannot apply, or adds a
		/// zero rate, is dropped too.
		/// </summary>
		public void SetSourceItem(Item item)
		{
			if (this.isEnchanting)
			{
				return;
			}
			this.sourceItem = item;
			if (this.scrollItem && (!item || !this.scrollItem.ingredientInfo.CanEnchantItem(item)))
			{
				this.scrollItem = null;
			}
			this.SetupScrollItem();
			if (this.optionItem && (!item || !this.optionItem.ingredientInfo.CanEnchantItem(item) || this.optionItem.ingredientInfo.GetEnchantRate(item) == 0f))
			{
				this.optionItem = null;
			}
			this.RefreshEnchantSlots(true);
		}

		public void SetScrollItem(Item item)
		{
			if (this.isEnchanting)
			{
				return;
			}
			// The slot keeps the template, so it stands for the item type and its count comes from
			// the bag.
			this.scrollItem = (item ? item.template : null);
			this.RefreshEnchantSlots(true);
		}

		public void SetOptionItem(Item item)
		{
			if (this.isEnchanting)
			{
				return;
			}
			Item item2 = item;
			// Three outcomes: a zero-rate option shows a popup and the slot is unchanged; with the
			// option slot empty and total rate already at 1 or more, a popup is shown and the slot
			// is unchanged; otherwise the template is stored.
			if (item2.ingredientInfo.GetEnchantRate(this.sourceItem) == 0f)
			{
				if (!string.IsNullOrEmpty(this.uselessOptionItem))
				{
					UIManager.instance.AddPopupMessage(this.uselessOptionItem, -1f);
				}
			}
			else if (!this.optionItem && this.totalSuccessRate >= 1f)
			{
				if (!string.IsNullOrEmpty(this.alreadyFullRate))
				{
					UIManager.instance.AddPopupMessage(this.alreadyFullRate, -1f);
				}
			}
			else
			{
				this.optionItem = item.template;
			}
			this.RefreshEnchantSlots(true);
			this.RefreshRates();
		}

		public void SetupScrollItem()
		{
			// Runs only for an owned source with an empty scroll slot, and scans the owner's
			// inventory slot by slot.
			if (!this.sourceItem || !this.sourceItem.owner)
			{
				return;
			}
			if (this.scrollItem)
			{
				return;
			}
			ItemBag itemInventory = this.sourceItem.owner.itemInventory;
			for (int i = 0; i < itemInventory.slotCount; i++)
			{
				Item item = itemInventory.GetItem(i) as Item;
				if (item)
				{
					bool flag;
					// The scan does not stop after the first pick, so a later grade-matched scroll
					// can replace a grade-None one under CanBeScrollItem's rules.
					if (this.CanBeScrollItem(item, out flag) && flag)
					{
						this.scrollItem = item.template;
						this.RefreshEnchantSlots(true);
					}
				}
			}
		}

		public void RefreshEnchantSlots(bool checkValidation = true)
		{
			// A missing source, or a scroll that is the source itself, empties the source; an
			// empty source or an option equal to the source then empties the scroll.
			if (!this.sourceItem || (this.scrollItem && this.scrollItem == this.sourceItem))
			{
				this.sourceItem = null;
			}
			if (!this.sourceItem || (this.optionItem && this.optionItem == this.sourceItem))
			{
				this.scrollItem = null;
			}
			if (this.resetSlotsWhenNoSource && !this.sourceItem)
			{
				this.scrollItem = null;
				this.optionItem = null;
			}
			int num = 0;
			if (this.scrollItem && this.uiScrollSlot.itemBag as ItemBag)
			{
				// The difference between two GetItemCount calls that differ only in their last
				// argument is subtracted from the displayed bag count.
				num = (this.uiScrollSlot.itemBag as ItemBag).GetItemCount(this.scrollItem.templateId, false, true) - (this.uiScrollSlot.itemBag as ItemBag).GetItemCount(this.scrollItem.templateId, false, false);
			}
			this.uiScrollSlot.itemDeltaCountInBag = -num;
			// An unenchanted source of the scroll's own template in the same bag is excluded from
			// the scroll count, so the source is not counted as an available scroll.
			if (this.sourceItem && this.scrollItem && this.sourceItem.templateId == this.scrollItem.templateId && this.sourceItem.enchantNumber == 0 && this.sourceItem.itemBag == this.uiScrollSlot.itemBag)
			{
				this.uiScrollSlot.itemDeltaCountInBag -= this.sourceItem.itemCount;
			}
			this.RefreshRates();
			// A source that cannot succeed with these ingredients loses them; the recursive call
			// passes false, so this clearing happens at most once.
			if (checkValidation && this.totalSuccessRate == 0f && this.sourceItem)
			{
				this.scrollItem = null;
				this.optionItem = null;
				this.RefreshEnchantSlots(false);
				return;
			}
			if (this.sourceItem)
			{
				// The name shown is the source's name at its next enchant display level and fixed
				// state.
				this.resultItemName = ItemManager.instance.GetItemDisplayname(this.sourceItem.templateName, this.sourceItem.itemGrade, this.sourceItem.displayNextEnchant, this.sourceItem.isFixedEnchant);
			}
			else
			{
				this.resultItemName = string.Empty;
			}
			this.MakeDiffString();
			// MakeOptionString runs after MakeDiffString and empties the same shared builders
			// before reusing them; the diff's strings are taken before that.
			this.MakeOptionString();
			this.UpdateData();
		}

		private void OnClickSlot(UITemplateRef slot)
		{
			if (this.isEnchanting)
			{
				return;
			}
			// Listeners handle the click before the slots are revalidated and refreshed.
			this.onClickSlot.Invoke(this, slot);
			this.RefreshEnchantSlots(true);
		}

		public void OnClickEnchant()
		{
			if (this.isEnchanting)
			{
				return;
			}
			// A zero rate means no scroll, or no chance of success, so the click is ignored.
			if (this.enchantRate == 0f)
			{
				return;
			}
			if (this.mEnchantCoroutine != null)
			{
				base.StopCoroutine(this.mEnchantCoroutine);
				this.mEnchantCoroutine = null;
			}
			// When failure can destroy the item, a confirmation is asked first; "No" does nothing
			// and "Yes" starts the same coroutine through OnConfirmDestruction.
			if (this.canBeDestroyed)
			{
				UIDlgCommon uIDlgCommon = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
				uIDlgCommon.showTitle = false;
				uIDlgCommon.text = "Dialog/EnchantItem/Message/ConfirmDestroy";
				uIDlgCommon.AddLabelButton("Button/No", true, null);
				uIDlgCommon.AddLabelButton("Button/Yes", true, new Action<DialogBase, object>(this.OnConfirmDestruction));
				return;
			}
			this.mEnchantCoroutine = base.StartCoroutine(this.ProcessEnchant(false));
		}

		private void OnConfirmDestruction(DialogBase dlg, object arg)
		{
			this.mEnchantCoroutine = base.StartCoroutine(this.ProcessEnchant(false));
		}

		protected virtual IEnumerator ProcessEnchant(bool isTest)
		{
			// Disables the enchant button, marks the run, clears the last-result text and hides
			// earlier result animations before any effect starts.
			this.canEnchantItem = false;
			this.isEnchanting = true;
			this.ResetLastEnchantedFactor();
			this.HideResult();
			// Effects are cloned under each slot's parent and moved to this panel's layer; the
			// wait runs only if at least one effect was played.
			FXSet fxSource = this.fxSourceItem ? this.fxSourceItem.PlayClone(this.sourceSlotParent, true, Vector3.zero, Quaternion.identity, null, null, null) : null;
			FXSet fxScroll = this.fxScrollItem ? this.fxScrollItem.PlayClone(this.scrollSlotParent, true, Vector3.zero, Quaternion.identity, null, null, null) : null;
			FXSet fxOption = this.fxOptionItem ? this.fxOptionItem.PlayClone(this.optionSlotParent, true, Vector3.zero, Quaternion.identity, null, null, null) : null;
			if (fxSource)
			{
				fxSource.SetLayer(base.gameObject.layer);
			}
			if (fxScroll)
			{
				fxScroll.SetLayer(base.gameObject.layer);
			}
			if (fxOption)
			{
				fxOption.SetLayer(base.gameObject.layer);
			}
			if (fxSource || fxScroll || fxOption)
			{
				yield return new WaitForSeconds(this.fxItemTime);
			}
			// If the source disappeared during the wait, the run ends without pausing updates or
			// calling EnchantItem.
			if (!this.sourceItem)
			{
				this.isEnchanting = false;
			}
			else
			{
				AudioClip failureSound = null;
				if (!isTest)
				{
					// Failure sound by tier: with minFixed 5 and minDestructive 10, an
					// enchantNumber of 3 plays the retry clip, 7 the fixed clip and 12 the destroy
					// clip.
					if (this.sourceItem.enchantNumber < this.sourceItem.minFixedEnchantNumber)
					{
						failureSound = this.resultSoundFailureRetry;
					}
					else if (this.sourceItem.enchantNumber < this.sourceItem.minDestructiveEnchantNumber)
					{
						failureSound = this.resultSoundFailureFixed;
					}
					else
					{
						failureSound = this.resultSoundFailureDestroy;
					}
				}
				Currency enchantCost = this.enchantCost;
				// The popup does not stop the attempt; whether it goes ahead is decided by
				// EnchantItem's return value.
				if (!isTest && enchantCost != null && !Currency.HasEnough(this.sourceItem.owner, enchantCost, 1) && !string.IsNullOrEmpty(this.notEnoughCurrencyMessage))
				{
					UIManager.instance.AddPopupMessage(LocalizationManager.instance.Format(this.notEnoughCurrencyMessage, new object[]
					{
						enchantCost.currencyItem.templateName
					}), -1f);
				}
				bool enchanted = true;
				bool tried = true;
				// Data updates are held while the item changes, and resumed both on the not-tried
				// path and after the result display.
				DataManager.instance.PauseUpdateData("EnchantItem");
				if (isTest)
				{
					enchanted = (UnityEngine.Random.Range(0f, 1f) < 0.7f);
				}
				else
				{
					tried = this.sourceItem.EnchantItem(this.scrollItem, this.optionItem, out enchanted);
				}
				if (!tried)
				{
					this.isEnchanting = false;
					DataManager.instance.ResumeUpdateData("EnchantItem");
				}
				else
				{
					if (enchanted)
					{
						if (this.resultSoundSuccess)
						{
							SoundManager.instance.PlaySound(this.resultSoundSuccess, this.resultSoundType, 1f, 1f, false, 0f, 0, null, SoundManager.SoundAttachType.TargetAttach);
						}
					}
					else if (failureSound)
					{
						SoundManager.instance.PlaySound(failureSound, this.resultSoundType, 1f, 1f, false, 0f, 0, null, SoundManager.SoundAttachType.TargetAttach);
					}
					if (tried)
					{
						// Waits for the whole result display, including its final delay, before
						// the slots are refreshed.
						yield return this.ProcessShowResult(enchanted);
					}
					DataManager.instance.ResumeUpdateData("EnchantItem");
					// If the source is gone or can no longer be enchanted or unfixed, all three
					// slots are emptied.
					if (!this.sourceItem || !this.sourceItem.isEnchantableOrUnfixable)
					{
						this.sourceItem = null;
						this.scrollItem = null;
						this.optionItem = null;
					}
					if (this.resetScrollWhenNotExist && this.uiScrollSlot && this.uiScrollSlot.itemCountInBag <= 0)
					{
						this.scrollItem = null;
					}
					// An option item with no copies left in the bag is removed from its slot.
					if (this.uiOptionSlot && this.uiOptionSlot.itemCountInBag <= 0)
					{
						this.optionItem = null;
					}
					this.RefreshEnchantSlots(true);
					if (this.container != null)
					{
						this.container.OnEnchant();
					}
					// Re-enabling comes last, after the refresh and the container's OnEnchant
					// callback.
					this.canEnchantItem = true;
					this.isEnchanting = false;
				}
			}
		}

		/// <summary>
		/// Deactivates both result animations when they are assigned.
		/// </summary>
		public void HideResult()
		{
			if (this.animSuccess)
			{
				this.animSuccess.gameObject.SetActive(false);
			}
			if (this.animFailure)
			{
				this.animFailure.gameObject.SetActive(false);
			}
		}

		public IEnumerator ProcessShowResult(bool enchanted)
		{
			if (enchanted)
			{
				FXSet fxResult = this.fxResultEnchant ? this.fxResultEnchant.PlayClone(this.resultTransform, true, Vector3.zero, Quaternion.identity, null, null, null) : null;
				if (fxResult)
				{
					fxResult.SetLayer(base.gameObject.layer);
					yield return new WaitForSeconds(this.fxResultSuccessTime);
				}
				// The source item records which option factor the enchant changed; its "Stats/"
				// key and formatted value are stored for display.
				this.lastEnchantedFactor = this.sourceItem.lastEnchantedOptionFactor;
				this.lastEnchantedOptionFactor = "Stats/" + this.lastEnchantedFactor.ToString();
				this.lastEnchantedOptionValue = FactorManager.GetFactorValue(this.sourceItem.lastEnchantedOptionFactor, this.sourceItem.lastEnchantedOptionValue, true);
				if (this.animSuccess)
				{
					this.animSuccess.gameObject.SetActive(true);
					// Stop before Play restarts the animation from its start even if it is still
					// playing.
					this.animSuccess.Stop();
					this.animSuccess.Play();
				}
				if (this.animFailure)
				{
					this.animFailure.gameObject.SetActive(false);
				}
			}
			else
			{
				// A failure clears the last-enchanted display and waits fxResultFailureTime before
				// showing the failure animation.
				this.lastEnchantedFactor = Factor.None;
				this.lastEnchantedOptionFactor = string.Empty;
				this.lastEnchantedOptionValue = string.Empty;
				yield return new WaitForSeconds(this.fxResultFailureTime);
				if (this.animFailure)
				{
					this.animFailure.gameObject.SetActive(true);
					this.animFailure.Stop();
					this.animFailure.Play();
				}
				if (this.animSuccess)
				{
					this.animSuccess.gameObject.SetActive(false);
				}
			}
			yield return new WaitForSeconds(this.enchantButtonDisableTime);
			yield break;
		}

		/// <summary>
		/// Switches the bound view between the possible-options table and the current options.
		/// </summary>
		public void ShowAvailableOptions()
		{
			this.showAvailableOptions = true;
		}

		public void ShowCurrentOptions()
		{
			this.showAvailableOptions = false;
		}

		/// <summary>
		/// Static scratch builders shared by every instance; each Make method clears the ones it
		/// uses and copies the text out into fields before it returns.
		/// </summary>
		private static StringBuilder sbNames = new StringBuilder();

		private static StringBuilder sbRate = new StringBuilder();

		private static StringBuilder sbCurrent = new StringBuilder();

		private static StringBuilder sbResult = new StringBuilder();

		private static StringBuilder sbNames1 = new StringBuilder();

		private static StringBuilder sbNames2 = new StringBuilder();

		private static StringBuilder sbCurrent1 = new StringBuilder();

		private static StringBuilder sbCurrent2 = new StringBuilder();
	}
}
