/*
 * Lists items as UI templates and forwards clicks. AddItem creates a template only for items whose
 * itemUse is valid, records it and subscribes to its click. OnClickItem maps a clicked template
 * back to its item and raises onClickItem. On close each template is unsubscribed and destroyed
 * before the base close runs.
 */
using System.Collections.Generic;
using NorneFen;
using UnityEngine;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
	public class UIDlgItemList : UIDlgCommon
	{
		public ItemBag itemBag;
		
		public string uiItemTemplate;
		public Transform uiItemParent;
		
		public EventDelegates1<TORRILIO.Item> onClickItem = new EventDelegates1<TORRILIO.Item>();

		private List<UIItem> mUiItemLIst = new List<UIItem>();
		
		protected override void OnCloseDialog()
		{
			foreach (var uiItem in mUiItemLIst)
			{
				uiItem.onClickTemplate.Remove(OnClickItem);
				UIManager.Destroy(uiItem.gameObject);
			}
			
			mUiItemLIst.Clear();
			
			base.OnCloseDialog();
		}

		public UIItem AddItem(Item item, int needCount = 0)
		{
			if (!item.itemUse.isValid)
				return null;
			
			var uiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemTemplate, uiItemParent);
			if (!uiItem)
				return null;
			
			mUiItemLIst.Add(uiItem);
			
			uiItem.onClickTemplate.Add(OnClickItem);
			
			uiItem.itemBag = itemBag;
			uiItem.item = item;
			
			if (uiItem.layoutElement)
				uiItem.layoutElement.ignoreLayout = false;

			// Set only when positive, so 0 keeps the template's own value.
			if (needCount > 0)
				uiItem.needCount = needCount;
			
			return uiItem;
		}

		protected virtual void OnClickItem(UITemplateRef uiTemplate)
		{
			Item item = uiTemplate.template as TORRILIO.Item;
			onClickItem.Invoke(item);
		}
	}
}
