using NorneFen;
using NorneFen.UI;
using UnityEngine.EventSystems;

namespace TORRILIO
{
	/// <summary>
	/// One item of a shop list: the item template and its price. A click opens the buy dialog for
	/// that price.
	/// </summary>
	public class UIShopListItem : UITemplateListItem
	{
		[DialogType]
		public string buyItemDialog = "BuyItem";

		ItemPrice mItemPrice;

		[DataObservable]
		public Item item
		{
			get { return itemPrice != null ? itemPrice.parentItem : template as Item; }
		}

		/// <summary>
		/// The price of the listed template, unless another one was set.
		/// </summary>
		[DataObservable]
		public ItemPrice itemPrice
		{
			get
			{
				if (mItemPrice != null)
					return mItemPrice;

				var templateItem = template as Item;
				return templateItem ? templateItem.price : null;
			}
			set
			{
				if (mItemPrice == value)
					return;

				mItemPrice = value;

				this.UpdateData("itemPrice", itemPrice);
				this.UpdateData("item", item);
			}
		}

		protected override void ReleaseItem()
		{
			base.ReleaseItem();

			mItemPrice = null;
		}

		protected override void OnClickItem(PointerEventData eventData)
		{
			// A copy shown outside a list (a tutorial's) has no list to tell.
			if (templateList)
				base.OnClickItem(eventData);

			var price = itemPrice;
			if (price == null || !price.parentItem)
				return;

			var dlg = DialogManager.instance.OpenDialog<UIDlgBuyItem>(buyItemDialog);
			if (dlg)
				dlg.itemPrice = price;
		}
	}
}
