/*
 * Lets the user choose how many of an item's stack to sell, then sells that amount. Setting item
 * spawns one UIItem widget and resets the count to the full stack. Every count change is clamped
 * and recomputes itemSellPrice as the unit sell price times the count. Plus and minus presses step
 * by one; held for more than half a second, they keep changing the count at countingSpeed per
 * second.
 */
using NorneFen;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	public class UIDlgSellItem : DlgCommon
	{
		public string uiTemplateType = string.Empty;
		public Transform itemParent;
		/// <summary>
		/// Units per second added or removed while a count button is held. Example: at 10 and 60
		/// fps, each frame adds about 0.17.
		/// </summary>
		public float countingSpeed = 10f;
		private UIItem mUiItem;
		private Item mItem;
		private int mItemCount = 1;
		private float mIncreaseCountTime;
		private float mDecreaseCountTime;
		/// <summary>
		/// The fractional count built up during a hold; it is truncated into itemCount each frame.
		/// </summary>
		private float mItemCounting;
		private Currency mItemSellPrice = new Currency();
		public static UIDlgSellItem instance
		{
			get;
			private set;
		}

		[DataObservable]
		public Currency itemSellPrice
		{
			get
			{
				return mItemSellPrice;
			}
		}

		[DataObservable]
		public Item item
		{
			get
			{
				return mItem;
			}
			set
			{
				if (this.CheckUpdateData("item", ref mItem, value))
				{
					if ((bool)item)
					{
						itemCount = item.itemCount;
						itemSellPrice.currencyCount = item.sellPrice.currencyCount * itemCount;
						itemSellPrice.UpdateData();
					}
					if (!mUiItem && !string.IsNullOrEmpty(uiTemplateType))
					{
						mUiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiTemplateType, itemParent);
					}
					mUiItem.item = value;
					this.UpdateData("showItemCount", showItemCount);
				}
			}
		}

		[DataObservable]
		public int itemCount
		{
			get
			{
				return mItemCount;
			}
			// Reads item, so item must be set first. The value is clamped to the range 0 to the
			// stack size, or only to at least 0 when the stack count is negative.
			set
			{
				int itemCount = item.itemCount;
				if (itemCount < 0)
				{
					value = Mathf.Max(value, 0);
				}
				else
				{
					value = Mathf.Clamp(value, 0, itemCount);
				}
				if (this.CheckUpdateData("itemCount", ref mItemCount, value))
				{
					itemSellPrice.currencyCount = item.sellPrice.currencyCount * this.itemCount;
					itemSellPrice.UpdateData();
				}
			}
		}

		[DataObservable]
		public bool showItemCount
		{
			get
			{
				if ((bool)item)
				{
					return item.itemCount > 1;
				}
				return false;
			}
		}

		protected override void Awake()
		{
			instance = this;
			base.Awake();
		}

		protected override void OnCloseDialog()
		{
			if (instance == this)
			{
				instance = null;
			}
			base.OnCloseDialog();
		}

		protected override void Start()
		{
			base.Start();
		}

		public void OnClickSell()
		{
			// Closes only when SellItem reports success; without an item or its owner, nothing
			// happens.
			if (!item || !item.owner)
			{
				return;
			}
			if (!item.SellItem(itemCount))
			{
				return;
			}
			CloseDialog();
		}

		public void OnPressIncreaseCount()
		{
			mIncreaseCountTime = Time.time;
			// The setter clamps the count; the accumulator starts from the stepped value.
			mItemCounting = ++itemCount;
		}

		public void OnPressDecreaseCount()
		{
			mDecreaseCountTime = Time.time;
			mItemCounting = --itemCount;
		}

		public void OnClickMax()
		{
			itemCount = (item ? item.itemCount : 0);
		}

		public void OnClickMin()
		{
			itemCount = 1;
		}

		protected virtual void Update()
		{
			// The hold repeat starts 0.5 s after a press while the left button stays down;
			// releasing the button resets both timers.
			if (mIncreaseCountTime != 0f && Time.time - mIncreaseCountTime > 0.5f)
			{
				if (Input.GetMouseButton(0))
				{
					mItemCounting += countingSpeed * Time.deltaTime;
					itemCount = (int)mItemCounting;
				}
			}
			else if (mDecreaseCountTime != 0f && Time.time - mDecreaseCountTime > 0.5f && Input.GetMouseButton(0))
			{
				mItemCounting -= countingSpeed * Time.deltaTime;
				itemCount = (int)mItemCounting;
			}
			if (!Input.GetMouseButton(0))
			{
				mIncreaseCountTime = 0f;
				mDecreaseCountTime = 0f;
			}
		}
	}
}
