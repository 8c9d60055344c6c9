/*
 * Exercises the item features from the town after the tutorial, mixing scripted taps with direct
 * calls on items and managers. Play here hides the base's and appends all printed text to mLog,
 * starting with the town entry in the constructor. Sent returns that log and clears it, so a test
 * calls Sent once to drop earlier output, plays, then looks for a request's name in what came
 * after. Find looks up the first item of a template in a bag, and NextDraw reseeds
 * UnityEngine.Random so the next draw lands on the wanted side of an enchant rate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorneFen;
using NorneFen.UI;
using Play;
using TORRILIO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The item jobs, played from the town's main layout with the player's input: the bag and the
	/// storage, equipping, using and opening, identifying, enchanting, selling, crafting, and the
	/// rules they rest on.
	/// </summary>
	[Collection("Player")]
	public class ItemTests : PlayerTest
	{
		/// <summary>
		/// Holds every Play's printed text until Sent takes it.
		/// </summary>
		readonly StringWriter mLog = new StringWriter();

		/// <summary>
		/// Each test starts with its own log, holding only the text the town entry printed.
		/// </summary>
		public ItemTests()
		{
			// The new character's tutorial is skipped, which puts the weapon in hand and buys the
			// lesson's potions and helmet; its help page is closed.
			mLog.Write(EnterTownPastTutorial());
		}

		/// <summary>Plays the lines, keeping what the player printed for Sent.</summary>
		new void Play(int frames, params string[] lines)
		{
			// The base's Play is named explicitly; an unqualified call here would be this method
			// itself.
			mLog.Write(PlayerTest.Play(frames, lines));
		}

		static TORRILIO.Character Hero { get { return D.selfCharacter; } }

		static TORRILIO.Item Find(ItemBag bag, string templateId)
		{
			// OfType skips empty slots; the result is null when the bag holds no item of that
			// template.
			return bag.slots.OfType<TORRILIO.Item>().FirstOrDefault(x => x.templateId == new Guid(templateId));
		}

		/// <summary>The requests sent since the last call, as the log shows them.</summary>
		string Sent()
		{
			string log = mLog.ToString();
			// Clearing the builder makes the next call return only text printed after this one.
			mLog.GetStringBuilder().Clear();
			return log;
		}

		[Fact]
		public void TheBagShowsItsTabsAndTheStorageKeepsWhatIsMovedIntoIt()
		{
			// The item inventory tab shows the item inventory's bag; BtnHuntingBag switches the
			// same view to the hunting bag.
			Play(60, "tap BtnInventory", "tap BtnItemInventory", "wait 2");
			UIDlgItemInventory inventory = UIDlgItemInventory.instance;
			Assert.Equal(ItemBagType.ItemInventory, inventory.itemBagType);
			Assert.Same(Hero.itemInventory, inventory.uiItemBag.itemBag);
			Play(10, "tap BtnHuntingBag", "wait 2");
			Assert.Same(Hero.huntingBag, inventory.uiItemBag.itemBag);
			Play(10, "tap BtnItemInventory", "tap SupplyBox", "wait 2");
			Assert.Equal(ItemCatalogue.BoxId, UIDlgItemDetail.instance.item.templateId.ToString());

			// Drops what was printed so far, so only the move's requests are searched below.
			Sent();
			Play(60, "tap DlgInventory(Clone)/BtnClose", "tap BtnStorage", "wait 2", "tap SupplyBox", "wait 30");
			Assert.NotNull(Find(Hero.itemStorage, ItemCatalogue.BoxId));
			Assert.Null(Find(Hero.itemInventory, ItemCatalogue.BoxId));
			// The move into storage is sent as an UpdateTISubDataRequest.
			Assert.Contains("UpdateTISubDataRequest", Sent());
		}
	
		[Fact]
		public void EquippingTheIdentifiedArmourAddsItsFactorsAndUnequippingTakesThemAway()
		{
			float defense = Hero.factorContainer.PhysicalDefense, maxHP = Hero.pointContainer.MaxHP;
			// Opens the supply box, then identifies the unknown leather armour it gave, so its
			// options are known.
			Play(200, "tap BtnInventory", "tap BtnItemInventory", "tap SupplyBox", "tap BtnOpen", "wait 70", "tap LeatherArmor", "tap BtnIdentify", "wait 2");
			ItemEquipment armor = (ItemEquipment)Find(Hero.itemInventory, ItemCatalogue.ArmorId);
			// What the armour adds in all: its base defense plus the defense of its diced options.
			float armorDefense = armor.itemFactorContainer.PhysicalDefense + armor.itemOptions.GetValue(Factor.PhysicalDefense);
			Assert.Equal(3f, armor.itemFactorContainer.PhysicalDefense);

			Play(10, "tap BtnEquip", "wait 2");
			Assert.Same(armor, Hero.itemEquipments.GetItem(EquipSlot.Body));
			// An equipped item belongs to no bag until it is unequipped back into the inventory.
			Assert.Null(armor.itemBag);
			Assert.Equal(defense + armorDefense, Hero.factorContainer.PhysicalDefense);
			// Max HP rises by the armour's MaxHP option, which may be 0.
			Assert.Equal(maxHP + armor.itemOptions.GetValue(Factor.MaxHP), Hero.pointContainer.MaxHP);

			Play(10, "tap LeatherArmor", "tap BtnUnequip", "wait 2");
			Assert.Null(Hero.itemEquipments.GetItem(EquipSlot.Body));
			Assert.Same(Hero.itemInventory, armor.itemBag);
			Assert.Equal(defense, Hero.factorContainer.PhysicalDefense);
			Assert.Equal(maxHP, Hero.pointContainer.MaxHP);

			// The inventory equips the item picked in its bag.
			Play(10, "tap LeatherArmor", "tap BtnEquipSelected", "wait 2");
			Assert.Same(armor, Hero.itemEquipments.GetItem(EquipSlot.Body));
			// Equipping from the inventory's selection closes the item detail.
			Assert.Null(UIDlgItemDetail.instance);
		}
	
		[Fact]
		public void TheEquippedSwordsDamageHitsTheSlimeAndUnequippedNoLonger()
		{
			// A slime instance serves as the target of the damage formula without a scene.
			TORRILIO.Character slime = (TORRILIO.Character)CharacterManager.instance.CreateInstance(new Guid(Fighters.SlimeId), Guid.NewGuid());
			Play(10, "wait 2");
			// A skill hit: the attacker's damage less the target's defense of 1, with no dice.
			Assert.Equal(10f + 5f - 1f, CombatHelper.CalcResultDamage(Hero, slime, 0f, true));
			// Unequipping the sword removes its 5 damage, leaving the hero's own 10 less the
			// slime's 1.
			Play(10, "tap BtnInventory", "tap BtnItemInventory", "tap Sword", "tap BtnUnequip", "wait 2");
			Assert.Equal(10f - 1f, CombatHelper.CalcResultDamage(Hero, slime, 0f, true));
		}

		[Fact]
		public void TheWornSwordAndHelmetAddOnlyTheLuckTheyHold()
		{
			// Neither holds any luck, so the hero's drop chances keep the luck of 0 it has alone.
			Assert.Equal(0f, Hero.factorContainer.Luck);
		}

		[Fact]
		public void APotionIsUsedAndTheBoxGivesWhatItHolds()
		{
			// At 50 HP the potion's 30 is seen in full: 80 after use.
			Hero.pointContainer.HP = 50f;
			Play(60, "tap BtnInventory", "tap BtnItemInventory", "tap Potion", "wait 2");
			TORRILIO.Item potion = UIDlgItemDetail.instance.item;
			int potions = potion.itemCount;
			Play(10, "tap BtnUse", "wait 2");
			Assert.Equal(potions - 1, potion.itemCount);
			Assert.Equal(80f, Hero.pointContainer.HP);

			Play(10, "tap BtnClose", "tap SupplyBox", "tap BtnOpen", "wait 2");
			Assert.IsType<UIDlgRewardItem>(DialogManager.instance.topDialog);
			Assert.Null(Find(Hero.itemInventory, ItemCatalogue.BoxId));
			// The box gave the armour unidentified and 3 ore.
			Assert.True(Find(Hero.itemInventory, ItemCatalogue.ArmorId).isUnknown);
			Assert.Equal(3, Find(Hero.itemInventory, ItemCatalogue.OreId).itemCount);
		}

		[Fact]
		public void APotionShortcutTakenOutOfItsCellCanBePlacedBackAndUsed()
		{
			NorneFen.GDK.ShortcutSlots bar = Hero.shortcutSlotsHP;
			NorneFen.GDK.IShortcutItem potion = bar.GetItem(0);
			NorneFen.GDK.IShortcutItem old;
			// Empties cell 0; the potion shortcut kept in a local is then put back in the same
			// cell.
			Assert.True(bar.SetItem(null, 0, true, out old));

			Assert.True(bar.SetItem(potion, 0, true, out old));
			Hero.pointContainer.HP = 20f;
			int potions = Hero.itemInventory.GetItemCount(new Guid(Items.PotionId));
			// The bag's potion button uses the shortcut that was put back.
			Play(20, "tap BtnInventory", "wait 5", "tap BtnPotion", "wait 1", "tap BtnClose");
			Assert.Equal(potions - 1, Hero.itemInventory.GetItemCount(new Guid(Items.PotionId)));
		}
	
		[Fact]
		public void AnUnknownItemIsIdentifiedForItsPriceAndRefusedWithoutIt()
		{
			Play(100, "tap BtnInventory", "tap BtnItemInventory", "tap SupplyBox", "tap BtnOpen", "wait 70", "tap DlgInventory(Clone)/BtnClose");
			ItemEquipment armor = (ItemEquipment)Find(Hero.itemInventory, ItemCatalogue.ArmorId);
			ulong gold = Hero.gold;

			// Without the price the detail's identify asks for gold, and the dialog's does nothing.
			Hero.gold = 19;
			// With 19 gold, one short of the price, the detail's identify shows a "Not enough"
			// dialog.
			Play(10, "tap BtnInventory", "tap BtnItemInventory", "tap LeatherArmor", "tap BtnIdentify", "wait 2");
			Assert.True(armor.isUnknown);
			Assert.StartsWith("Not enough", ((UIDlgCommon)DialogManager.instance.topDialog).title);
			// The other route, the identify dialog's button, leaves the armour unknown and the
			// gold at 19.
			Play(10, "tap Cancel", "tap DlgItemDetail(Clone)/BtnClose", "tap DlgInventory(Clone)/BtnClose", "tap BtnIdentifyItem", "tap LeatherArmor", "tap BtnIdentify", "wait 2");
			Assert.True(armor.isUnknown);
			Assert.Equal(19ul, Hero.gold);

			Hero.gold = gold;
			Play(10, "tap DlgIdentifyItem(Clone)/BtnClose", "tap BtnIdentifyItem", "tap LeatherArmor", "wait 2");
			UIDlgIdentifyItem dialog = (UIDlgIdentifyItem)DialogManager.instance.topDialog;
			// The price shown is 20 gold.
			Assert.Equal(20, dialog.identifyPrice.currencyCount);

			Play(10, "tap BtnIdentify", "wait 2");
			Assert.False(armor.isUnknown);
			Assert.NotEmpty(armor.optionString);
			Assert.Equal(gold - 20, Hero.gold);
		}
	
		/// <summary>Seeds the random numbers so that the next draw is at most the rate, or above it.</summary>
		static void NextDraw(float rate, bool within)
		{
			// Tries seeds from 0 upwards with no limit, so the rate must leave room for a draw on
			// the wanted side.
			for (int seed = 0; ; seed++)
			{
				UnityEngine.Random.InitState(seed);
				// Range(0f, 1f) can return 1, so a rate of 1 is within for every draw.
				if ((UnityEngine.Random.Range(0f, 1f) <= rate) == within)
				{
					// Reseeding with the found seed makes the checked draw the next one again for
					// the code under test.
					UnityEngine.Random.InitState(seed);
					return;
				}
			}
		}

		[Fact]
		public void TheSwordIsEnchantedWithAScrollFromItsDetail()
		{
			// The tutorial left the sword in the right hand.
			TORRILIO.Item sword = (TORRILIO.Item)Hero.itemEquipments.GetItem(EquipSlot.RightHand);
			float damage = Hero.factorContainer.PhysicalDamage;
			Play(10, "tap BtnInventory", "tap BtnItemInventory", "tap Sword", "tap DlgItemDetail(Clone)/BtnEnchant", "wait 3");
			UIEnchantItem enchant = ((UIDlgEnchantItem)DialogManager.instance.topDialog).uiEnchantItem;
			Assert.Same(sword, enchant.sourceItem);
			Assert.Equal(ItemCatalogue.ScrollId, enchant.scrollItem.templateId.ToString());
			// At level 0 success is certain, and the damage shown before enchanting is 5.
			Assert.Equal(1f, enchant.totalSuccessRate);
			Assert.Equal("5", enchant.currentFactorValues);

			Play(60, "tap Enchant/BtnEnchant", "wait 50");
			Assert.Equal(1, sword.enchantLevel);
			// One scroll spent, four left, and the sword's damage rose by 2.
			Assert.Equal(4, Find(Hero.itemInventory, ItemCatalogue.ScrollId).itemCount);
			Assert.Equal(damage + 2f, Hero.factorContainer.PhysicalDamage);
			Assert.Equal(ItemCatalogue.EnchantRates[1], enchant.totalSuccessRate);
		}

		[Fact]
		public void TheEnchantRateDecidesSuccessFailureAndDestruction()
		{
			TORRILIO.Item sword = (TORRILIO.Item)Hero.itemEquipments.GetItem(EquipSlot.RightHand);
			// Passes the scroll's template; the inventory stack still loses one per call, so these
			// four calls leave 1 of the 5.
			TORRILIO.Item scroll = Find(Hero.itemInventory, ItemCatalogue.ScrollId).template;
			float baseRate, rate;
			bool success;
			// Two forced successes take the sword from level 0 to 2; level 0 also tries one
			// failure.
			for (int level = 0; level < 2; level++)
			{
				Assert.True(sword.GetEnchantRate(new List<TORRILIO.Item> { scroll }, out baseRate, out rate));
				Assert.Equal(ItemCatalogue.EnchantRates[level], rate);
				// Forces the next draw within the rate, so this enchant succeeds.
				NextDraw(rate, true);
				Assert.True(sword.EnchantItem(scroll, null, out success));
				Assert.True(success);
				Assert.Equal(level + 1, sword.enchantLevel);
				if (level == 0)
				{
					// A failure below the fixing step keeps the item and its level.
					NextDraw(ItemCatalogue.EnchantRates[1], false);
					Assert.True(sword.EnchantItem(scroll, null, out success));
					Assert.False(success);
					Assert.Equal(1, sword.enchantLevel);
					Assert.Equal(1, sword.enchantFailureCount);
					Assert.Equal(ItemStatus.Normal, sword.itemStatus);
				}
			}

			// From the destructive step on, a failure destroys the item into the trash.
			NextDraw(ItemCatalogue.EnchantRates[2], false);
			// Past the destructive step the failure marks the sword EnchantFailed and moves it
			// from the hand into the trash.
			Assert.True(sword.EnchantItem(scroll, null, out success));
			Assert.False(success);
			Assert.Equal(ItemStatus.EnchantFailed, sword.itemStatus);
			Assert.Same(Hero.trashBag, sword.itemBag);
			Assert.Null(Hero.itemEquipments.GetItem(EquipSlot.RightHand));
			Assert.Equal(1, Find(Hero.itemInventory, ItemCatalogue.ScrollId).itemCount);
			// A destroyed item can no longer be enchanted.
			Assert.False(sword.EnchantItem(scroll, null, out success));
		}
	
		[Fact]
		public void ItemsAreSoldForTheirPriceIntoTheTrashWhichDeletesTheOldestWhenFull()
		{
			TORRILIO.Item potion = Find(Hero.itemInventory, Items.PotionId);
			int potions = potion.itemCount;
			ulong gold = Hero.gold;
			// BtnMin sets the count to sell to 1.
			Play(10, "tap BtnInventory", "tap BtnItemInventory", "tap Potion", "tap DlgItemDetail(Clone)/BtnSell", "tap BtnMin", "wait 2");
			UIDlgSellItem sell = UIDlgSellItem.instance;
			Assert.Equal(1, sell.itemCount);
			Assert.Equal(potion.sellPrice.currencyCount, sell.itemSellPrice.currencyCount);
			Play(10, "tap DlgSellItem(Clone)/BtnSell", "wait 2");
			Assert.Equal(potions - 1, potion.itemCount);
			// The gold rises by one potion's price.
			Assert.Equal(gold + (ulong)potion.sellPrice.currencyCount, Hero.gold);

			// The sell window sells what is picked in the bag, at the sum of their prices.
			Play(100, "tap SupplyBox", "tap BtnOpen", "wait 70", "tap Sword", "tap BtnUnequip", "wait 2");
			// Five items by template name, all picked in the sell window's bag.
			string[] names = { "Potion", "WeaponScroll", "IronOre", "LeatherArmor", "Sword" };
			// The first inventory item of each name, in the order the taps pick them.
			var picked = names.Select(name => Hero.itemInventory.slots.OfType<TORRILIO.Item>().First(x => x.templateName == name)).ToList();
			Play(10, new[] { "tap BtnOpenSell" }.Concat(names.Select(name => "tap " + name)).Concat(new[] { "wait 2" }).ToArray());
			UIDlgItemInventory inventory = UIDlgItemInventory.instance;
			Assert.Equal(picked, inventory.itemsToSell);
			// The total is each picked item's price times its stack count.
			int price = picked.Sum(x => x.sellPrice.currencyCount * x.itemCount);
			Assert.Equal(price, inventory.sellPricesGold.currencyCount);

			gold = Hero.gold;
			int trashed = Hero.trashBag.occupiedSlots;
			// Drops earlier output before the sale.
			Sent();
			Play(10, "tap SellWindow/BtnSell", "wait 2");
			Assert.Equal(gold + (ulong)price, Hero.gold);
			Assert.Equal("The items sold for " + price + " gold.", ((UIDlgCommon)DialogManager.instance.topDialog).text);

			// The trash keeps the last four: the oldest one is deleted (the ones sold together
			// are as old as the clock tells them apart).
			Assert.Equal(4, Hero.trashBag.occupiedSlots);
			// Four of the five are in the trash, marked Sold.
			Assert.Equal(4, picked.Count(x => x && x.itemBag == Hero.trashBag && x.itemStatus == ItemStatus.Sold));
			// One picked item tests false, the one deleted when the trash was full.
			Assert.Equal(1, picked.Count(x => !x));
			Play(10, "tap OK", "tap BtnTrashBag", "wait 2");
			// The trash bag opens in the same inventory view.
			Assert.Same(Hero.trashBag, inventory.uiItemBag.itemBag);
		}
	
		[Fact]
		public void AScrollIsCraftedFromOreAndTheSwordUpgradedOnceItIsInTheBag()
		{
			// The box's 3 ore are the craft's material.
			Play(100, "tap BtnInventory", "tap BtnItemInventory", "tap SupplyBox", "tap BtnOpen", "wait 70", "tap DlgInventory(Clone)/BtnClose");
			TORRILIO.Item ore = Find(Hero.itemInventory, ItemCatalogue.OreId);
			int scrolls = Find(Hero.itemInventory, ItemCatalogue.ScrollId).itemCount;
			Play(10, "tap BtnCraftItem", "tap WeaponScroll", "tap BtnCraft", "wait 2");
			TORRILIO.ItemExchangeSlot slot = Hero.enchantScrollSlots.slots[0];
			Assert.Equal(ItemCatalogue.ScrollRecipeId, slot.exchangeId);
			Assert.True(slot.timer.isActive);
			// The scroll recipe took 2 of the 3 ore.
			Assert.Equal(1, ore.itemCount);

			// Finished at once: the crafted scroll waits in its slot until it is taken.
			Play(10, "tap BtnFinishNow", "tap OK", "wait 2");
			// Finished at once, the scroll stays in the slot until tapped.
			Assert.True(slot.resultItem.isValid);
			Play(10, "tap WeaponScroll", "wait 2");
			Assert.Equal(scrolls + 1, Find(Hero.itemInventory, ItemCatalogue.ScrollId).itemCount);
			// Taking it empties the slot's result and adds one scroll to the inventory.
			Assert.False(slot.resultItem.isValid);

			// The upgrade is refused while the sword is worn, not in the bag.
			Play(10, "tap SteelSword", "tap BtnCraft", "wait 2");
			// The worn sword cannot be used: no recipe enters the slot, and the ore stays at 1.
			Assert.True(string.IsNullOrEmpty(slot.exchangeId));
			Assert.Equal(1, ore.itemCount);

			// Once unequipped, it goes in with the ore, and comes out of the slot when the time is up.
			Play(10, "tap DlgCraftItem(Clone)/BtnClose", "tap BtnInventory", "tap BtnItemInventory", "tap Sword", "tap BtnUnequip", "tap DlgInventory(Clone)/BtnClose", "tap BtnCraftItem", "tap SteelSword", "tap BtnCraft", "wait 2");
			Assert.Equal(ItemCatalogue.SteelSwordRecipeId, slot.exchangeId);
			Assert.Null(Find(Hero.itemInventory, Items.SwordId));
			// The upgrade took the sword and the last ore.
			Assert.Equal(0, ore.itemCount);
			// Moves the clock's tick count ahead so that the craft timer is past its end during
			// the frames.
			Clock.SetTickCountOffset(3000);
			try
			{
				Play(10, "wait 5");
			}
			finally
			{
				// Reset in finally so the rest of the tests run on the real clock even if Play
				// throws.
				Clock.SetTickCountOffset(0);
			}
			Assert.True(slot.resultItem.isValid);
			// Tapping the recipe takes the finished steel sword.
			Play(10, "tap SteelSword", "wait 2");
			Assert.NotNull(Find(Hero.itemInventory, ItemCatalogue.SteelSwordId));
		}
	
		[Fact]
		public void TheSmithHeldByHisContractCraftsInHisOwnSlots()
		{
			Play(100, "tap BtnInventory", "tap BtnItemInventory", "tap SupplyBox", "tap BtnOpen", "wait 70", "tap DlgInventory(Clone)/BtnClose");
			ItemNPC contract = (ItemNPC)Find(Hero.itemInventory, ItemCatalogue.SmithContractId);
			// The contract builds the smith's NPC instance.
			contract.MakeNPCInstance();
			NPC smith = contract.npcInstance;
			Assert.True(smith.canCraftItem);
			// Opens the crafting window for the smith; the taps below craft in his slots.
			smith.CraftItem();
			Play(10, "wait 2", "tap WeaponScroll", "tap BtnCraft", "wait 2");
			TORRILIO.ItemExchangeSlot slot = smith.craftItemSlots.slots[0];
			Assert.Equal(ItemCatalogue.ScrollRecipeId, slot.exchangeId);
			// The hero's ore is still spent: 3 down to 1.
			Assert.Equal(1, Find(Hero.itemInventory, ItemCatalogue.OreId).itemCount);
			Play(10, "tap BtnFinishNow", "tap OK", "wait 2");
			Assert.True(slot.resultItem.isValid);
		}
	
		[Fact]
		public void DicedOptionsComeFromTheGradesTables()
		{
			Play(100, "tap BtnInventory", "tap BtnItemInventory", "tap SupplyBox", "tap BtnOpen", "wait 70");
			ItemEquipment armor = (ItemEquipment)Find(Hero.itemInventory, ItemCatalogue.ArmorId);
			var counts = new HashSet<int>();
			// Twenty seeds dice the options again each time.
			for (int seed = 0; seed < 20; seed++)
			{
				UnityEngine.Random.InitState(seed);
				ItemOptionManager.instance.DiceOptions(armor);
				float hp = armor.itemOptions.GetValue(Factor.MaxHP), defense = armor.itemOptions.GetValue(Factor.PhysicalDefense);
				Assert.Contains(hp, new[] { 0f, 10f, 20f });
				Assert.Contains(defense, new[] { 0f, 1f, 2f });
				// Counts how many of the two options were given a value in this roll.
				counts.Add((hp > 0f ? 1 : 0) + (defense > 0f ? 1 : 0));
			}
			// Some rolls gave one option and some both; none gave zero.
			Assert.Equal(new HashSet<int> { 1, 2 }, counts);

			// A grade without tables gets no options, and loses those it had.
			armor.itemGrade = ItemGrade.A;
			// Dicing with grade A clears the options the armour had.
			ItemOptionManager.instance.DiceOptions(armor);
			Assert.Equal(0f, armor.itemOptions.GetValue(Factor.MaxHP));
			Assert.Equal(0f, armor.itemOptions.GetValue(Factor.PhysicalDefense));
		}

		[Fact]
		public void ASaleTakesAValidCountAndPaysItsPrice()
		{
			TORRILIO.Item potion = Find(Hero.itemInventory, Items.PotionId);
			int potions = potion.itemCount, price = potion.sellPrice.currencyCount;
			ulong gold = Hero.gold;
			Assert.False(potion.SellItem(potions + 1));
			// Too many and negative counts are refused, and the gold is unchanged.
			Assert.False(potion.SellItem(-1));
			Assert.Equal(gold, Hero.gold);

			Assert.True(potion.SellItem(2));
			Assert.Equal(potions - 2, potion.itemCount);
			// A partial sale leaves the rest of the stack Normal.
			Assert.Equal(ItemStatus.Normal, potion.itemStatus);
			Assert.Equal(gold + (ulong)(2 * price), Hero.gold);

			// No count sells the whole stack.
			Assert.True(potion.SellItem());
			Assert.Equal(ItemStatus.Sold, potion.itemStatus);
			Assert.Same(Hero.trashBag, potion.itemBag);
			// The total gold equals all the potions times the price.
			Assert.Equal(gold + (ulong)(potions * price), Hero.gold);
		}

		[Fact]
		public void AFullBagRefusesTheBoxAndTheUnequippedSword()
		{
			// Fills every empty slot with new armour instances.
			while (Hero.itemInventory.emptySlots > 0)
				Hero.itemInventory.AddItem(ItemManager.instance.CreateInstance(new Guid(ItemCatalogue.ArmorId), Guid.NewGuid()));
			Play(10, "tap BtnInventory", "tap BtnItemInventory", "tap SupplyBox", "tap BtnOpen", "wait 2");
			Assert.NotNull(Find(Hero.itemInventory, ItemCatalogue.BoxId));
			// The box stays unopened, with a popup saying the bag is full.
			Assert.Equal("The bag is full", UnityEngine.Object.FindObjectOfType<PopupMessage>().message);

			Play(10, "tap DlgItemDetail(Clone)/BtnClose", "tap Sword", "tap BtnUnequip", "wait 2");
			// There is no room for the sword, so it stays in the right hand.
			Assert.NotNull(Hero.itemEquipments.GetItem(EquipSlot.RightHand));
		}
	}
}
