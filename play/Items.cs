// The item templates, as the item manager holds them: one of each kind that the jobs use.
using System.Collections.Generic;
using NorneFen.GDK;
using TORRILIO;
using UnityEngine;

namespace Play
{
	/// <summary>
	/// Builds the base item templates and adds each to the item manager's template list, where
	/// other files then reach them by these ids.
	/// </summary>
	public static class Items
	{
		public const string SwordId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f0301";
		public const string HelmetId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f0302";
		public const string PotionId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f0303";

		/// <summary>
		/// The sword, helmet and potion are made first because ItemCatalogue.AddTemplates takes
		/// them by id to give them factors and enchant steps.
		/// </summary>
		public static void AddTemplates(TORRILIO.ItemManager items)
		{
			ItemEquipment sword = Item<ItemEquipment>(items, "Sword", SwordId, 100);
			sword.equipSlot = EquipSlot.RightHand;

			ItemEquipment helmet = Item<ItemEquipment>(items, "Helmet", HelmetId, 50);
			helmet.equipSlot = EquipSlot.Head;

			ItemUsable potion = Item<ItemUsable>(items, "Potion", PotionId, 10);
			potion.usableType = UsableItemType.HPPotion;
			potion.usableInInventory = true;
			potion.dropAsUnknown = false;

			Shop.AddItems(items);
			ItemCatalogue.AddTemplates(items);
		}

		/// <summary>An item template priced in gold, with a fixed id.</summary>
		public static T Item<T>(TORRILIO.ItemManager items, string name, string id, int gold) where T : TORRILIO.Item
		{
			T item = Templates.Template<T>(name, id);
			item._templateName = name;
			item.priceList.Add(new ItemPrice(CurrencyType.Gold, gold, 1));
			// The sell price is half the buy price by integer division: the sword's 100 gives 50,
			// and an odd 5 would give 2.
			item.sellPrice = new Currency { currencyType = CurrencyType.Gold, currencyCount = gold / 2 };
			ItemActor actor = item.gameObject.AddComponent<ItemActor>();
			actor._actorResRef.resourcePath = Characters.ActorRes("Items/" + name);
			ActionSet actions = item.gameObject.AddComponent<ActionSet>();
			actions.Equipped = item.gameObject.AddComponent<ActionEquipped>();
			actions.Dropping = item.gameObject.AddComponent<ActionDropping>();
			actions.Dropped = item.gameObject.AddComponent<ActionDropped>();
			actor.actionSet = actions;
			// This runs after the actor and action components are attached; ItemCatalogue's
			// Factors calls it again once it adds a factor container.
			item.SetupComponents();
			items.templatePrefabs.Add(item);
			return item;
		}

		/// <summary>A count of an item, as a template's item lists hold it.</summary>
		public static ItemReferer Referer(string id, int count = 1)
		{
			// The count defaults to one, so Referer(BoxId) means a single box.
			return new ItemReferer { templateId = id, itemCount = count };
		}
	}
}
