// The item dialogs and the item views that the UI manager instantiates by type, the popup
// messages, and the town's buttons that open them: the bag (inventory, hunting bag, trash,
// transfer, sell), an item's detail, the storage, identifying, enchanting, selling, crafting and
// the upgrade list. Each dialog shows the texts and the buttons that its jobs read and tap; a
// button that the dialog shows only at times is toggled by the value that the code sets for it.
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class ItemDialogs
	{
		/// <summary>The item views, by the types that the code asks for.</summary>
		public const string ItemCommon = "Item.Common";
		public const string ItemCount = "Item.Count";
		public const string ItemReward = "Item.Reward";

		public const string Inventory = "Inventory";
		public const string ItemDetail = "ItemDetail";
		public const string Storage = "Storage";
		public const string IdentifyItem = "IdentifyItem";
		public const string EnchantItem = "EnchantItem";
		public const string SellItem = "SellItem";
		public const string CraftItem = "CraftItem";
		public const string ItemUpgrade = "ItemUpgrade";
		public const string RewardItem = "RewardItem";

		/// <summary>The item views and the popup messages of the UI manager.</summary>
		public static UIManager AddTemplates(UIManager ui)
		{
			ui.uiTemplatePrefabs.Add(NewUIItem(ItemCommon));
			ui.uiTemplatePrefabs.Add(NewUIItem(ItemCount));
			ui.uiTemplatePrefabs.Add(NewUIItem(ItemReward));

			PopupMessageContainer popups = UnityPlayer.NewPrefab("Popups").AddComponent<PopupMessageContainer>();
			popups.popupMessage = Layer<PopupMessage>(popups.gameObject, "Popup");
			popups.popupMessage.text = Text(popups.popupMessage.gameObject, "Message");
			ui.popupMessageContainers.Add(popups);
			return ui;
		}

		public static void AddDialogs(DialogManager manager)
		{
			// The bag opens as the inventory, as the hunting bag of another player and as a
			// friend's equipment.
			foreach (string type in new[] { Inventory, "HuntingBag", "Equipments" })
				manager.dialogPrefabs.Add(NewInventory(type));
			manager.dialogPrefabs.Add(NewItemDetail());
			manager.dialogPrefabs.Add(NewStorage());
			manager.dialogPrefabs.Add(NewIdentifyItem());
			manager.dialogPrefabs.Add(NewEnchantItem());
			manager.dialogPrefabs.Add(NewSellItem());
			manager.dialogPrefabs.Add(NewCraftItem());
			manager.dialogPrefabs.Add(NewItemUpgrade());
		}

		/// <summary>The main layout's buttons of the item jobs.</summary>
		public static void AddButtons(GameObject layout)
		{
			foreach (string type in new[] { Inventory, Storage, IdentifyItem, EnchantItem, CraftItem })
				Child(layout, "Btn" + type).AddComponent<BtnOpenDialog>().dialogType = type;
			TORRILIO.ItemExchange upgrades = ItemCatalogue.Recipes(Child(layout, "BtnUpgrade"));
			upgrades.isUpgrade = true;
		}

		#region Views

		/// <summary>An item's view: its name, enchant, count and whether it is unknown; a tap on it is its click.</summary>
		static TORRILIO.UIItem NewUIItem(string type)
		{
			GameObject go = UnityPlayer.NewPrefab("UIItem");
			go.AddComponent<RectTransform>();
			TORRILIO.UIItem item = go.AddComponent<TORRILIO.UIItem>();
			item.uiTemplateType = type;
			go.AddComponent<Button>().onClick.AddPersistentListener(item, "OnClickTemplate");
			Bind(Text(go, "Name"), item, "item.templateName");
			Bind(Text(go, "Enchant"), item, "item.displayEnchant");
			Bind(Text(go, "Count"), item, type == ItemCount ? "countPerNeed" : type == ItemReward ? "itemCount" : "item.itemCount");
			Bind(Text(go, "Custom"), item, "customText");
			Show(Text(go, "Unknown", "(unknown)").gameObject, item, "item.isUnknown");
			return item;
		}

		/// <summary>A bag's list: a cell for each slot, whose item view shows while the slot holds an item.</summary>
		public static TORRILIO.UIItemBag Bag(GameObject parent, string name)
		{
			TORRILIO.UIItemBag bag = Child(parent, name).AddComponent<TORRILIO.UIItemBag>();
			TORRILIO.UIItemBagItem cell = List<TORRILIO.UIItemBagItem>(bag, "Slot");
			cell.uiTemplateType = ItemCommon;
			cell.uiTemplateParent = Show(Child(cell.gameObject, "Tile"), cell, "item").transform;
			return bag;
		}

		/// <summary>Shows the object while the container's value is set, or true.</summary>
		static GameObject Show(GameObject go, DataContainer container, string dataName)
		{
			DataToggler toggler = go.AddComponent<DataToggler>();
			toggler.dataContainer = container;
			toggler.dataName = dataName;
			toggler.targetValue = "True";
			return go;
		}

		/// <summary>A button that calls the target's method, shown while the dialog's flag is true.</summary>
		static Button Button(GameObject parent, string name, Object target, string method, DataContainer container, string shownBy)
		{
			Button button = Content.Button(parent, name, target, method);
			Show(button.gameObject, container, shownBy);
			return button;
		}

		#endregion

		#region Dialogs

		/// <summary>
		/// The bag: its tabs, the transfer of the hunting bag, the equipment slots, the character's
		/// factors and gold, and the sell window with the items picked to sell.
		/// </summary>
		static UIDlgItemInventory NewInventory(string type)
		{
			UIDlgItemInventory dialog = Dialogs.NewCommon<UIDlgItemInventory>(type);
			Bind(Text(dialog.gameObject, "BagType"), dialog, "itemBagType");
			Bind(Text(dialog.gameObject, "HP"), dialog, "character.pointContainer.displayHP");
			Bind(Text(dialog.gameObject, "Gold"), dialog, "character.gold");
			foreach (string tab in new[] { "ItemInventory", "HuntingBag", "TrashBag", "TransferItems", "OpenSell" })
				Content.Button(dialog.gameObject, "Btn" + tab, dialog, "OnClick" + tab);
			Content.Button(dialog.gameObject, "BtnEquipSelected", dialog, "OnClickEquip");
			dialog.shortcutSlotHP = Skills.ShortcutBar(dialog.gameObject);

			GameObject slots = Child(dialog.gameObject, "Equipments");
			EquipSlot[] equipSlots = { EquipSlot.RightHand, EquipSlot.Body, EquipSlot.Head };
			dialog.equipSlots = new UIEquipSlot[equipSlots.Length];
			for (int i = 0; i < equipSlots.Length; i++)
			{
				UIEquipSlot slot = Child(slots, equipSlots[i].ToString()).AddComponent<UIEquipSlot>();
				slot.equipSlot = equipSlots[i].ToString();
				slot.uiTemplateType = ItemCommon;
				dialog.equipSlots[i] = slot;
			}

			((DlgItemBag)dialog).uiItemBag = Bag(dialog.gameObject, "Bag");
			dialog.sellWindow = Child(dialog.gameObject, "SellWindow");
			Text(dialog.sellWindow, "SellTitle", "To sell:");
			dialog.uiItemBag2 = Bag(dialog.sellWindow, "ToSell");
			Bind(Text(dialog.sellWindow, "SellPrice"), dialog, "sellPricesGold.scaledCurrencyCount");
			foreach (string action in new[] { "Unknowns", "Sell", "CloseSell" })
				Content.Button(dialog.sellWindow, "Btn" + action, dialog, "OnClick" + action);
			dialog.sellWindow.SetActive(false);
			return dialog;
		}

		/// <summary>An item's detail: the item, its factors and prices, the buttons of what can be done with it, a box's contents.</summary>
		static UIDlgItemDetail NewItemDetail()
		{
			UIDlgItemDetail dialog = Dialogs.NewCommon<UIDlgItemDetail>(ItemDetail);
			dialog.uiTemplateType = ItemCommon;
			dialog.itemParent = Child(dialog.gameObject, "Item").transform;
			Bind(Text(dialog.gameObject, "Factors"), dialog, "itemFactorString");
			Bind(Text(Show(Child(dialog.gameObject, "Identify"), dialog, "showIdentifyButton"), "IdentifyPrice"), dialog, "identifyPrice.scaledCurrencyCount");
			Bind(Text(dialog.gameObject, "SellPrice"), dialog, "sellPrice.scaledCurrencyCount");
			foreach (string action in new[] { "Equip", "Unequip", "Use", "Open", "Identify", "Enchant", "Sell" })
				Button(dialog.gameObject, "Btn" + action, dialog, "OnClick" + action, dialog, "show" + action + "Button");
			dialog.dropBoxItemTemplate = ItemCount;
			dialog.dropBoxItemParent = Show(Child(dialog.gameObject, "BoxItems"), dialog, "hasDropBox").transform;
			return dialog;
		}

		/// <summary>The storage: the inventory or the hunting bag, and the storage; a tap moves an item across.</summary>
		static UIDlgItemStorage NewStorage()
		{
			UIDlgItemStorage dialog = Dialogs.NewCommon<UIDlgItemStorage>(Storage);
			dialog.useItemDetail = false;
			foreach (string tab in new[] { "ItemInventory", "HuntingBag" })
				Content.Button(dialog.gameObject, "Btn" + tab, dialog, "OnClick" + tab);
			((DlgItemBag)dialog).uiItemBag = Bag(dialog.gameObject, "Bag");
			Text(dialog.gameObject, "StorageTitle", "Storage:");
			dialog.uiItemBag2 = Bag(dialog.gameObject, "Stored");
			return dialog;
		}

		/// <summary>Identifying: the unknown items picked, their price, and the inventory's unknown items to pick.</summary>
		static UIDlgIdentifyItem NewIdentifyItem()
		{
			UIDlgIdentifyItem dialog = Dialogs.NewCommon<UIDlgIdentifyItem>(IdentifyItem);
			dialog.useItemDetail = false;
			dialog.uiItemList = Child(dialog.gameObject, "Picked").AddComponent<UITemplateInstanceList>();
			dialog.uiItemList.initListOnStart = false;
			UITemplateInstanceListItem picked = List<UITemplateInstanceListItem>(dialog.uiItemList, "Item");
			picked.uiTemplateType = ItemCommon;
			Show(picked.gameObject, picked, "instance");
			Bind(Text(dialog.gameObject, "Price"), dialog, "identifyPrice.scaledCurrencyCount");
			Content.Button(dialog.gameObject, "BtnIdentify", dialog, "OnClickIdentify");
			Content.Button(dialog.gameObject, "BtnSelectAll", dialog, "OnClickSelectAll");
			((DlgItemBag)dialog).uiItemBag = Bag(dialog.gameObject, "Bag");
			return dialog;
		}

		/// <summary>
		/// Enchanting: the source item, the scroll, the rate and cost, the result, and the
		/// inventory's sources or ingredients to pick.
		/// </summary>
		static UIDlgEnchantItem NewEnchantItem()
		{
			UIDlgEnchantItem dialog = Dialogs.NewCommon<UIDlgEnchantItem>(EnchantItem);
			UIEnchantItem enchant = Child(dialog.gameObject, "Enchant").AddComponent<UIEnchantItem>();
			dialog.uiEnchantItem = enchant;
			enchant.uiSourceItemType = ItemCommon;
			enchant.uiIngredientItemType = ItemCount;
			enchant.sourceSlotParent = Child(enchant.gameObject, "Source").transform;
			enchant.scrollSlotParent = Child(enchant.gameObject, "Scroll").transform;
			enchant.optionSlotParent = Child(enchant.gameObject, "Option").transform;
			enchant.resultTransform = Child(enchant.gameObject, "Result").transform;
			enchant.fxResultFailureTime = 0.2f;
			enchant.enchantButtonDisableTime = 0.2f;
			Bind(Text(enchant.gameObject, "Rate"), enchant, "totalSuccessRate");
			Bind(Text(enchant.gameObject, "Count"), enchant, "displayEnchantCount");
			Bind(Text(enchant.gameObject, "ResultName"), enchant, "resultItemName");
			Show(Text(enchant.gameObject, "Destroyable", "Destroyed on failure").gameObject, enchant, "canBeDestroyed");
			enchant.animSuccess = Text(enchant.gameObject, "Success", "Enchanted!").gameObject.AddComponent<Animation>();
			enchant.animFailure = Text(enchant.gameObject, "Failure", "Failed").gameObject.AddComponent<Animation>();
			Button(enchant.gameObject, "BtnEnchant", enchant, "OnClickEnchant", enchant, "canEnchantItem");
			Content.Button(dialog.gameObject, "BtnSourceBag", dialog, "OnClickSourceBag");
			Content.Button(dialog.gameObject, "BtnIngredientBag", dialog, "OnClickIngredientBag");
			((DlgItemBag)dialog).uiItemBag = Bag(dialog.gameObject, "Bag");
			return dialog;
		}

		/// <summary>Selling: the item, the count to sell and its price.</summary>
		static UIDlgSellItem NewSellItem()
		{
			UIDlgSellItem dialog = Dialogs.NewCommon<UIDlgSellItem>(SellItem);
			dialog.uiTemplateType = ItemCommon;
			dialog.itemParent = Child(dialog.gameObject, "Item").transform;
			Bind(Text(dialog.gameObject, "SellCount"), dialog, "itemCount");
			Bind(Text(dialog.gameObject, "Price"), dialog, "itemSellPrice.scaledCurrencyCount");
			Content.Button(dialog.gameObject, "BtnSell", dialog, "OnClickSell");
			Content.Button(dialog.gameObject, "BtnMax", dialog, "OnClickMax");
			Content.Button(dialog.gameObject, "BtnMin", dialog, "OnClickMin");
			return dialog;
		}

		/// <summary>
		/// Crafting: the recipes, the chosen recipe's target, ingredients and price, and the
		/// crafting slots, where a craft can be finished at once and a tap on a crafted item takes it.
		/// </summary>
		static UIDlgCraftItem NewCraftItem()
		{
			UIDlgCraftItem dialog = Dialogs.NewCommon<UIDlgCraftItem>(CraftItem);
			dialog.uiItemExchange = Child(dialog.gameObject, "Recipes").AddComponent<UIItemExchange>();
			List<UIItemExchangeItem>(dialog.uiItemExchange, "Recipe").uiItemType = ItemCommon;
			GameObject recipe = Show(Child(dialog.gameObject, "Recipe"), dialog, "hasSelectedItem");
			dialog.targetItemType = ItemCommon;
			dialog.targetItemParent = Child(recipe, "Target").transform;
			dialog.sourceItemType = ItemCount;
			dialog.sourceItemParent = Child(recipe, "Ingredients").transform;
			Bind(Text(recipe, "Price"), dialog, "craftPrice.scaledCurrencyCount");
			Content.Button(recipe, "BtnCraft", dialog, "OnClickCraftItem");

			dialog.uiSlots = Child(dialog.gameObject, "Slots").AddComponent<UICraftItemSlots>();
			UICraftItemSlot slot = List<UICraftItemSlot>(dialog.uiSlots, "Slot");
			slot.uiItemTemplate = ItemCommon;
			slot.uiItemParent = Show(Child(slot.gameObject, "Item"), slot, "isOccupied").transform;
			Show(Text(slot.gameObject, "Progress", "Crafting...").gameObject, slot, "isProgress");
			Show(Text(slot.gameObject, "Done", "Done").gameObject, slot, "isDone");
			Button(slot.gameObject, "BtnFinishNow", slot, "OnClickFinishNow", slot, "isProgress");
			return dialog;
		}

		/// <summary>The upgrades that the inventory's items allow, as an exchange lists them.</summary>
		static NorneFen.GDK.UIDlgItemExchange NewItemUpgrade()
		{
			NorneFen.GDK.UIDlgItemExchange dialog = Dialogs.NewCommon<NorneFen.GDK.UIDlgItemExchange>(ItemUpgrade);
			dialog.uiItemExchange = Child(dialog.gameObject, "Upgrades").AddComponent<UIItemExchange>();
			List<UIItemExchangeItem>(dialog.uiItemExchange, "Upgrade").uiItemType = ItemCommon;
			return dialog;
		}

		#endregion
	}
}
