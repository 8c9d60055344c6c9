/*
 * A dialog for buying an item in a chosen quantity. The itemPrice setter copies the price, resets
 * the quantity to 1 and creates the preview cell once. The itemCount setter clamps the quantity to
 * the buy limit and recomputes the total cost. Holding the increase or decrease button repeats the
 * change after half a second. The static instance is set in Awake and cleared on close. OnClickBuy
 * passes the item, quantity and price to the player's BuyItem and closes the dialog on success.
 */
using UnityEngine;

using NorneFen;
using NorneFen.UI;

namespace TORRILIO
{
	public class UIDlgBuyItem : DlgCommon
	{
		public static UIDlgBuyItem instance { get; private set; }

		public Transform	itemParent;
		public string		uiTemplateType = string.Empty;

		// 	옵저버블 타입
		//
		//		itemPrice
		// 
		//		item
		// 
		//		totalItemCount
		// 
		//		이벤트 타입
		//
		//		OnClickBuy ()
		//
		//		OnClickMax ()
		//
		//		OnClickMin ()

		bool		mShowItemCount = true;
		float		mIncreaseCountTime = 0f;
		float		mDecreaseCountTime = 0f;
		/// <summary>
		/// Float accumulator for hold-to-repeat, so per-frame fractions add up before being
		/// truncated to a quantity.
		/// </summary>
		float		mItemCounting = 0f;
		public float	countingSpeed = 10f;

		ItemPrice 	mItemPrice = new ItemPrice();
        int			mItemCount = 1;
		UIItem		mUiItem = null;

		[DataObservable]
		public ItemPrice itemPrice
		{
			get
			{
				return mItemPrice;
			}
			set
			{
				// A reference check; passing the held instance back does nothing.
				if (mItemPrice == value)
					return;
				
				mItemCount = 1;

				if (value != null)
					mItemPrice.CopyFrom(value);
				else
					mItemPrice.Reset();
				
				if (!mUiItem && !string.IsNullOrEmpty(uiTemplateType))
					mUiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiTemplateType, itemParent);

				if (mUiItem)
				{
					mUiItem.item = mItemPrice != null ? mItemPrice.parentItem : null;
					mUiItem.itemCount = mItemPrice != null ? mItemPrice.itemCount : 0;
				}

				// The quantity selector is shown only when one purchase gives a single item that
				// can stack.
				showItemCount = mItemPrice.itemCount == 1 && mItemPrice.parentItem.maxStackCount > 1;

				this.UpdateData();
			}
		}

		[DataObservable]
		public Item item
		{
			get
			{
				return itemPrice != null ? itemPrice.parentItem : null;
			}
		}

		[DataObservable]
        public int itemCount
        {
            set
            {
				// A negative limit means unlimited, so only the floor of 0 applies. Otherwise the
				// limit is divided by the bundle size: a limit of 20 with 5 items per purchase
				// allows at most 4 purchases.
				int maxBuyCount = item.maxBuyCount;
				if (maxBuyCount < 0)
					value = Mathf.Max(value, 0);
				else
					value = Mathf.Clamp(value, 0, maxBuyCount/item.price.itemCount);

				if (this.CheckUpdateData("itemCount", ref mItemCount, value))
				{
					this.UpdateData("totalItemCount", totalItemCount);
					// Total cost is the scaled unit price times the quantity, for example 30 × 4 =
					// 120.
					itemPrice.currencyCount = item.price.scaledCurrencyCount * itemCount;
					itemPrice.UpdateData();
				}
            }
            get
            {
                return mItemCount;
            }
        }

		[DataObservable]
		public bool showItemCount
		{
			set
			{
				if (mShowItemCount == value)
					return;

				mShowItemCount = value;
				this.UpdateData("showItemCount", showItemCount);
			}

			get
			{
				return mShowItemCount;
			}
		}

		[DataObservable]
		public int totalItemCount
		{
			get
			{
				// Items received are the bundle size times the quantity: 5 × 4 = 20.
				return itemPrice.itemCount * itemCount;
			}
		}

		protected override void Awake()
		{
			instance = this;

			base.Awake();
		}

		protected override void OnCloseDialog()
		{
			base.OnCloseDialog();

			if (instance == this)
				instance = null;
		}

		protected override void Start()
		{
			base.Start();

			// An unlimited item is capped at 999 here.
			int maxBuyCount = item.maxBuyCount;
			if (maxBuyCount < 0)
				maxBuyCount = 999;

			itemCount = Mathf.Min(itemCount, maxBuyCount);
		}

		public void OnClickBuy()
		{
			if (!D.selfCharacter)
				return;
			
			if (!D.selfCharacter.BuyItem(item, itemCount, itemPrice))
				return;

			CloseDialog();
		}

		public void OnPressIncreaseCount()
		{
			mItemCounting = itemCount = itemCount + 1;
			mIncreaseCountTime = Time.time;
		}

		public void OnPressDecreaseCount()
		{
			mItemCounting = itemCount = itemCount - 1;
			mDecreaseCountTime = Time.time;
		}

		public void OnClickMax()
		{
			int itemCount = 999;

			if (item.price.isValid)
			{
				int currencyCount = (int)D.selfCharacter.GetCurrencyCount(item.price.currencyType);
				// The affordable quantity is the currency held divided by the unit price, at least
				// 1: 250 / 30 gives 8. The itemCount setter then clamps it to the buy limit.
				itemCount = Mathf.Max(1, currencyCount / item.price.scaledCurrencyCount);
			}

			this.itemCount = itemCount;
		}

		public void OnClickMin()
		{
			itemCount = 1;
		}

		protected virtual void Update()
		{
			// After a 0.5 s hold, the quantity changes at countingSpeed per second, about one step
			// every 0.1 s at the default 10.
			if (mIncreaseCountTime != 0f && Time.time - mIncreaseCountTime > 0.5f)
			{
				if (Input.GetMouseButton(0))
				{
					mItemCounting += countingSpeed * Time.deltaTime;
					itemCount = (int)mItemCounting;
				}
			}
			else if (mDecreaseCountTime != 0f && Time.time - mDecreaseCountTime > 0.5f)
			{
				if (Input.GetMouseButton(0))
				{
					mItemCounting -= countingSpeed * Time.deltaTime;
					itemCount = (int)mItemCounting;
				}
			}

			// Releasing the button stops the repeat until the next press.
			if (!Input.GetMouseButton(0))
			{
				mIncreaseCountTime = 0f;
				mDecreaseCountTime = 0f;
			}
		}
	}
}
