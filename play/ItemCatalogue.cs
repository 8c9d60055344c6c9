// The item catalogue of the item jobs, beside Items.cs: the gear's factors and enchant steps, the
// enchant scroll, the box and what it holds, the crafting ingredient and the recipes, the smith
// who crafts them and his contract, and the option tables that identifying an item rolls. The hero gets them as the code gives items: its
// template's default items, and what its box holds.
using System;
using System.Collections.Generic;
using NorneFen.GDK;
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class ItemCatalogue
	{
		public const string ArmorId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1301";
		public const string ScrollId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1302";
		public const string BoxId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1303";
		public const string OreId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1304";
		public const string SteelSwordId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1305";
		public const string SmithContractId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1307";
		public const string SmithId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1308";
		public const string BoxDropId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1310";
		public const string ScrollRecipeId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1320";
		public const string SteelSwordRecipeId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1321";

		/// <summary>The enchant type of the weapons, which the scroll enchants.</summary>
		public const string Weapon = "Weapon";
		/// <summary>The option type of the armour, whose options identifying rolls.</summary>
		public const string Armor = "Armor";

		/// <summary>The chance of the scroll at each enchant step: sure, then one in two.</summary>
		public static readonly float[] EnchantRates = { 1f, 0.5f, 0.5f };

		/// <summary>The items of the jobs, added to the item manager's templates after Items.cs's.</summary>
		public static void AddTemplates(TORRILIO.ItemManager items)
		{
			items.useItemContainerAsSubData = true;

			ItemEquipment sword = (ItemEquipment)Template(items, Items.SwordId);
			Factors(sword, f => f.PhysicalDamage = 5f);
			sword.enchantType = Weapon;
			sword.maxEnchantLevel = 3;
			sword.minFixedEnchantNumber = 2;
			sword.minDestructiveEnchantNumber = 2;
			// Each enchant step holds the sword's whole damage: Item.Awake resets the sword's factors to it.
			for (int level = 0; level <= sword.maxEnchantLevel; level++)
				sword.enchantFactors.Add(new ItemEnchantFactor { valueOp = ValueOperator.Add, PhysicalDamage = 5f + 2f * level });

			Factors(Template(items, Items.PotionId) as TORRILIO.Item, f => f.HP = 30f);
			Factors(Template(items, Items.HelmetId) as TORRILIO.Item, f => f.PhysicalDefense = 1f);

			ItemEquipment steelSword = Items.Item<ItemEquipment>(items, "SteelSword", SteelSwordId, 300);
			steelSword.equipSlot = EquipSlot.RightHand;
			Factors(steelSword, f => f.PhysicalDamage = 12f);

			ItemEquipment armor = Items.Item<ItemEquipment>(items, "LeatherArmor", ArmorId, 80);
			armor.equipSlot = EquipSlot.Body;
			armor.optionType = Armor;
			armor.identifyPrice = new Currency { currencyType = CurrencyType.Gold, currencyCount = 20 };
			Factors(armor, f => f.PhysicalDefense = 3f);

			ItemIngredient scroll = Items.Item<ItemIngredient>(items, "WeaponScroll", ScrollId, 20);
			scroll.dropAsUnknown = false;
			Set(scroll, "_maxStackCount", 99);
			Set(scroll, "ingredients", new ItemEnchantIngredients { ingredientType = ItemIngredientType.Scroll });
			ItemEnchantIngredient ingredient = scroll.gameObject.AddComponent<ItemEnchantIngredient>();
			ingredient.enchantTypeList.Add(Weapon);
			ingredient.enchantRates.Add(new ItemEnchantRate { itemGrade = ItemGrade.None, enchantRateList = new List<float>(EnchantRates), spendCountList = { 1 } });

			ItemIngredient ore = Items.Item<ItemIngredient>(items, "IronOre", OreId, 4);
			ore.dropAsUnknown = false;
			Set(ore, "_maxStackCount", 99);

			Items.Item<ItemNPC>(items, "SmithContract", SmithContractId, 100).npcTemplate = sSmith;

			ItemDropBox box = Items.Item<ItemDropBox>(items, "SupplyBox", BoxId, 40);
			box.dropAsUnknown = false;
			ItemDrop drop = Templates.Template<ItemDrop>("SupplyBoxDrop", BoxDropId);
			drop.diceType = ItemDiceType.Each;
			drop.spawnDataList.Add(new ItemDropData { item = armor, itemCount = new Vector2(1f, 1f), spawnRate = 1f });
			drop.spawnDataList.Add(new ItemDropData { item = ore, itemCount = new Vector2(3f, 3f), spawnRate = 1f });
			box.itemDrops.Add(drop);
		}

		static NPC sSmith;

		/// <summary>
		/// The smith: an NPC whose crafting slots make the recipes. The player holds it by its
		/// contract item, from which the village puts it in a slot.
		/// </summary>
		public static NPC NewSmith()
		{
			sSmith = Templates.Template<NPC>("Smith", SmithId);
			sSmith.gameObject.AddComponent<CharacterActor>()._actorResRef.resourcePath = Characters.ActorRes("Actors/Smith");
			sSmith.craftItemSlots = Add<TORRILIO.ItemExchangeSlots>(sSmith.gameObject);
			sSmith.craftItemSlots.slotsName = "SmithSlots";
			((ItemExchangeSlotsBase)sSmith.craftItemSlots).itemExchange = Recipes(Child(sSmith.craftItemSlots.gameObject, "Recipes"));
			return sSmith;
		}

		/// <summary>
		/// What the hero carries of the item jobs: its box, scrolls and smith, bags that
		/// turn gold into the hero's gold, a trash bag that
		/// takes what is sold or destroyed, the equipment's factors that add to its own, and the
		/// crafting slots with the recipes.
		/// </summary>
		public static void SetupHero(TORRILIO.Character hero)
		{
			hero.defaultItems.Add(Items.Referer(BoxId));
			hero.defaultItems.Add(Items.Referer(ScrollId, 5));
			hero.defaultItems.Add(Items.Referer(SmithContractId));

			foreach (TORRILIO.ItemBag bag in hero.GetComponentsInChildren<TORRILIO.ItemBag>(true))
			{
				if (bag.bagName != ItemBagType.TrashBag.ToString())
					bag.filterList.Add(bag.gameObject.AddComponent<ItemBagFilterCurrency>());
				bag.filterList.Add(bag.gameObject.AddComponent<ItemBagFilterTrash>());
				bag.isTrashBag = bag.bagName == ItemBagType.TrashBag.ToString();
				if (bag.isTrashBag)
					Set(bag, "_slotCount", 4);
			}

			ItemEquipments equipments = hero.GetComponentInChildren<ItemEquipments>(true);
			equipments.itemFactorContainer = equipments.gameObject.AddComponent<ItemFactorContainer>();

			hero.enchantScrollSlots = Add<TORRILIO.ItemExchangeSlots>(hero.gameObject);
			hero.enchantScrollSlots.slotsName = "CraftSlots";
			((ItemExchangeSlotsBase)hero.enchantScrollSlots).itemExchange = Recipes(Child(hero.enchantScrollSlots.gameObject, "Recipes"));
		}

		/// <summary>
		/// The recipes: a scroll made of ore, and the sword upgraded with ore into the steel sword.
		/// </summary>
		public static TORRILIO.ItemExchange Recipes(GameObject go)
		{
			TORRILIO.ItemExchange exchange = go.AddComponent<TORRILIO.ItemExchange>();
			TORRILIO.ItemExchangeData scroll = new TORRILIO.ItemExchangeData { exchangeName = "WeaponScroll", exchangeId = ScrollRecipeId, duration = 2f };
			scroll.targetItem = Items.Referer(ScrollId);
			scroll.consumeItems.Add(Items.Referer(OreId, 2));
			exchange.items.Add(scroll);

			TORRILIO.ItemExchangeData upgrade = new TORRILIO.ItemExchangeData { exchangeName = "SteelSword", exchangeId = SteelSwordRecipeId, duration = 2f };
			upgrade.targetItem = Items.Referer(SteelSwordId);
			upgrade.upgradeItem = Items.Referer(Items.SwordId);
			upgrade.consumeItems.Add(Items.Referer(OreId, 1));
			exchange.items.Add(upgrade);
			return exchange;
		}

		/// <summary>The options that identifying the armour rolls: one or two, of life or defense.</summary>
		public static void SetupOptions(ItemOptionManager options)
		{
			ItemOptionCounts counts = new ItemOptionCounts { itemGrade = ItemGrade.C };
			counts.spawnDataList.Add(new ItemOptionCount { optionCount = 1, spawnRate = 1f });
			counts.spawnDataList.Add(new ItemOptionCount { optionCount = 2, spawnRate = 1f });
			options.itemOptionCounts.Add(counts);

			ItemOptionFactors factors = new ItemOptionFactors { itemGrades = { ItemGrade.C }, optionTypes = { Armor, string.Empty } };
			factors.spawnDataList.Add(new ItemOptionFactor { optionFactor = Factor.MaxHP, spawnRate = 1f });
			factors.spawnDataList.Add(new ItemOptionFactor { optionFactor = Factor.PhysicalDefense, spawnRate = 1f });
			options.itemOptionFactors.Add(factors);

			foreach (Factor factor in new[] { Factor.MaxHP, Factor.PhysicalDefense })
			{
				ItemOptionValues values = new ItemOptionValues { itemGrades = { ItemGrade.C }, optionTypes = { Armor, string.Empty }, factors = { factor } };
				values.spawnDataList.Add(new ItemOptionValue { optionValue = factor == Factor.MaxHP ? 10f : 1f, spawnRate = 1f });
				values.spawnDataList.Add(new ItemOptionValue { optionValue = factor == Factor.MaxHP ? 20f : 2f, spawnRate = 1f });
				options.itemOptionValues.Add(values);
			}
		}

		/// <summary>The item's own factors, which equipping adds to the character's.</summary>
		static void Factors(TORRILIO.Item item, Action<ItemFactorContainer> set)
		{
			ItemFactorContainer factors = item.gameObject.AddComponent<ItemFactorContainer>();
			set(factors);
			item.SetupComponents();
		}
	}
}
