// The shop and the currencies: the gold and CC currency items, the shop list and the buy dialog
// that CurrencyManager's shop buttons open, the in-app product (the CC pack) with the IAP manager
// and its Unity IAP module, the hot time's prices and the coupon input. The other content of this
// area (the magic doll, the dungeon office, the village) hangs on the same calls.
using NorneFen;
using NorneFen.IAP;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Shop
	{
		public const string GoldId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1400";
		public const string CCId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1401";
		public const string CCProductId = "cc_100";

		public const string ShopDialog = "Shop";
		public const string BuyItemDialog = "BuyItem";
		public const string CouponDialog = "Dialog/InputCoupon";

		static readonly string[,] sEnglish =
		{
			{ "Format/Currency/Enough", "{0}" },
			{ "Format/Currency/NotEnough", "{0} (not enough)" },
			{ "Dialog/NotEnoughCurrency/Title", "Not enough {0}" },
			{ "Dialog/NotEnoughCurrency/Content", "You have not enough {0}. Buy some?" },
			{ "Button/Buy", "Buy" },
			{ "Button/Close", "Close" },
			{ "Button/Send", "Send" },
			{ "Word/Start", "Start" },
			{ "Dialog/Error/Title", "Error" },
			{ "Dialog/Error/IAP/Purchase", "The purchase failed ({0})" },
			{ "Dialog/HotTime/Title", "Hot time" },
			{ "Dialog/HotTime/Desc", "Drops are boosted for a while." },
			{ "Dialog/InputCoupon/Title", "Coupon" },
			{ "Dialog/InputCoupon/Message", "Enter the coupon's code" },
			{ "Dialog/Coupon/Title", "Coupon" },
			{ "Dialog/Coupon/Result/Success", "The coupon ({0}) is redeemed: see your mail." },
			{ "Dialog/Coupon/Result/AlreadyReceivedID", "This coupon was already used." },
			{ "Dialog/Coupon/Result/AlreadyReceivedType", "A coupon of this kind was already used." },
			{ "Dialog/Coupon/Result/InvalidCoupon", "This coupon is not valid." },
		};

		/// <summary>The currency items and the CC pack, the in-app product; then the other items of this area.</summary>
		public static void AddItems(TORRILIO.ItemManager items)
		{
			// Gold: 1000 for 10 CC in the gold shop.
			ItemCurrency gold = Items.Item<ItemCurrency>(items, "Gold", GoldId, 0);
			gold.currencyType = CurrencyType.Gold;
			Set(gold, "_maxStackCount", 0);
			gold.shopType = ItemShop.Cash;
			gold.priceList.Clear();
			gold.priceList.Add(new ItemPrice(CurrencyType.CC, 10, 1000));
			gold.hotTimeDropCountScale = 2f;
			gold.ValidateItem();

			// The CC pack: 100 CC for one store purchase.
			ItemCurrency cc = Items.Item<ItemCurrency>(items, "CC", CCId, 0);
			cc.currencyType = CurrencyType.CC;
			Set(cc, "_maxStackCount", 0);
			cc.shopType = ItemShop.Cash;
			cc.priceList.Clear();
			cc.priceList.Add(new ItemPrice(CurrencyType.IAP, 1, 100) { productId = CCProductId });
			cc.ValidateItem();

			MagicDoll.AddItems(items);
			Village.AddItems(items);
		}

		/// <summary>Sold in the shop (the cash shop's list) at a price in gold.</summary>
		public static T ShopItem<T>(TORRILIO.ItemManager items, string name, string id, int gold) where T : TORRILIO.Item
		{
			T item = Items.Item<T>(items, name, id, gold);
			item.shopType = ItemShop.Cash;
			item.ValidateItem();
			return item;
		}

		/// <summary>What this area adds to the manager root: dialogs, managers' values, texts.</summary>
		public static void AddManagers(GameObject root)
		{
			DialogManager dialogs = root.GetComponentInChildren<DialogManager>();
			dialogs.dialogPrefabs.Add(NewShop());
			dialogs.dialogPrefabs.Add(NewBuyItem());
			dialogs.dialogPrefabs.Add(NewCouponInput());

			IAPManager iap = Add<IAPManager>(root);
			iap.productList.Add(new IAPProduct { productId = CCProductId, productName = "CC", productType = IAPProductType.Consumable });
			iap.moduleList.Add(Add<UnityIAPModule>(iap.gameObject));

			HotTimeManager hotTime = root.GetComponentInChildren<HotTimeManager>();
			hotTime.countInfos.Add(new HotTimeManager.CountInfo { duration = 600f, price = new Currency() });
			hotTime.countInfos.Add(new HotTimeManager.CountInfo { duration = 600f, price = new Currency(CurrencyType.CC, 10) });

			Add<CouponManager>(root);

			Localization.AddTexts(root, sEnglish);
			MagicDoll.AddManagers(root);
			DungeonOffice.AddManagers(root);
			Village.AddManagers(root);
		}

		/// <summary>The town's buttons and balances of this area, on the main layout.</summary>
		public static void AddTownButtons(GameObject layout)
		{
			Bind(Text(layout, "Gold"), TORRILIO.DataProxy.instance, "selfCharacter.gold").GetComponent<DataDisplayer>().prefixes.Add("Gold ");
			Bind(Text(layout, "CC"), TORRILIO.DataProxy.instance, "selfPlayer.cc").GetComponent<DataDisplayer>().prefixes.Add("CC ");
			Button(layout, "BtnShop", CurrencyManager.instance, "OnClickCurrencyShop");
			Button(layout, "BtnGoldShop", CurrencyManager.instance, "OnClickGoldShop");
			Button(layout, "BtnCashShop", CurrencyManager.instance, "OnClickCashShop");
			Button(layout, "BtnHotTime", HotTimeManager.instance, "BuyHotTime");
			Bind(Text(layout, "HotTimes"), TORRILIO.DataProxy.instance, "selfCharacter.hotTime_Count").GetComponent<DataDisplayer>().prefixes.Add("Hot times today ");
			Button(layout, "BtnCoupon", CouponManager.instance, "OpenInputDialogSelfUser");
			MagicDoll.AddTownButtons(layout);
			DungeonOffice.AddTownButtons(layout);
			Village.AddTownButtons(layout);
		}

		/// <summary>The shop: its list of items, each with its name and price, a tap opening the buy dialog.</summary>
		static UIDlgItemShop NewShop()
		{
			UIDlgItemShop dialog = Dialogs.NewCommon<UIDlgItemShop>(ShopDialog);
			dialog.useItemDetail = false;
			dialog.uiShopList = Child(dialog.gameObject, "ShopList").AddComponent<UIShopList>();
			UIShopListItem item = List<UIShopListItem>(dialog.uiShopList, "ShopItem");
			item.buyItemDialog = BuyItemDialog;
			Button button = Button(item.gameObject, "BtnItem", item, "OnClickItem");
			Bind(Text(button.gameObject, "Name"), item, "itemPrice.shopDisplayName");
			Bind(Text(button.gameObject, "Price"), item, "itemPrice.displayPrice");
			return dialog;
		}

		/// <summary>The buy dialog: the item, the count and the whole price, and the buy button.</summary>
		static UIDlgBuyItem NewBuyItem()
		{
			UIDlgBuyItem dialog = Dialogs.NewCommon<UIDlgBuyItem>(BuyItemDialog);
			Bind(Text(dialog.gameObject, "Item"), dialog, "itemPrice.shopDisplayName");
			Bind(Text(dialog.gameObject, "Count"), dialog, "totalItemCount").GetComponent<DataDisplayer>().prefixes.Add("x");
			Bind(Text(dialog.gameObject, "Price"), dialog, "itemPrice.displayPrice");
			Button(dialog.gameObject, "BtnBuy", dialog, "OnClickBuy");
			return dialog;
		}

		/// <summary>The coupon's input: four boxes of four characters, and the label buttons the coupon manager adds.</summary>
		static DlgMultiInput NewCouponInput()
		{
			DlgMultiInput dialog = Dialogs.NewCommon<DlgMultiInput>(CouponDialog);
			for (int i = 1; i <= 4; i++)
				dialog.inputFields.Add(Child(dialog.gameObject, "Code" + i).AddComponent<InputField>());
			return dialog;
		}
	}
}
