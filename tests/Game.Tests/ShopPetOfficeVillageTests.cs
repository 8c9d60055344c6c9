using System;
using System.IO;
using NorneFen.UI;
using Play;
using TORRILIO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The shop, the magic doll, the dungeon office, the village, the in-app purchase, the hot time
	/// and the coupon, played from the start with the player's input. A new character has the
	/// hero's starting gold (1000).
	/// </summary>
	[Collection("Player")]
	public class ShopPetOfficeVillageTests : PlayerTest
	{
		public ShopPetOfficeVillageTests()
		{
			EnterTown();
		}

		static int Count(string templateId)
		{
			return D.selfCharacter.itemInventory.GetItemCount(new Guid(templateId));
		}

		[Fact]
		public void TheShopSellsTheDollAtItsPrice()
		{
			Play(120, "tap BtnShop", "tap Magic Doll", "tap BtnBuy", "wait 5");

			Assert.Equal(500ul, D.selfCharacter.gold);
			Assert.Equal(1, Count(MagicDoll.DollId));
			Assert.IsType<UIDlgItemShop>(DialogManager.instance.topDialog);
		}

		[Fact]
		public void APriceThatCannotBePaidIsRefused()
		{
			Play(120, "tap BtnGoldShop", "tap Gold (1,000)", "tap BtnBuy", "wait 5");

			Assert.Equal(1000ul, D.selfCharacter.gold);
			Assert.Equal(0, D.selfPlayer.cc);
			// The price's currency is offered for sale instead.
			Currency wanting = Assert.IsAssignableFrom<Currency>(DialogManager.instance.topDialog.userData);
			Assert.Equal(CurrencyType.CC, wanting.currencyType);
			Assert.NotNull(UIDlgBuyItem.instance);
		}

		[Fact]
		public void BuyingChecksTheBalanceAndTheBagAgainstTheWholePrice()
		{
			Character hero = D.selfCharacter;
			Item food = ItemManager.instance.GetTemplate(new Guid(MagicDoll.FoodId)) as Item;

			// The whole price of three bundles of ten is charged, and only when it can be paid.
			hero.gold = 29;
			Assert.False(hero.BuyItem(food, 3, new ItemPrice(CurrencyType.Gold, 30, 10) { parentItem = food }));
			Assert.Equal(29ul, hero.gold);
			hero.gold = 30;
			Assert.True(hero.BuyItem(food, 3, new ItemPrice(CurrencyType.Gold, 30, 10) { parentItem = food }));
			Assert.Equal(0ul, hero.gold);
			Assert.Equal(30, Count(MagicDoll.FoodId));

			// A price in CC is checked against the player's CC, not the character's gold.
			hero.gold = 1000;
			Assert.False(hero.BuyItem(food, 1, new ItemPrice(CurrencyType.CC, 1, 1) { parentItem = food }));
			Assert.Equal(1000ul, hero.gold);

			// What the bag cannot take is refused before anything is paid.
			for (int i = 0; i < hero.itemInventory.slotCount; i++)
				if (!hero.itemInventory.GetItem(i))
					hero.itemInventory.AddItem(ItemManager.instance.CreateInstance(new Guid(Items.SwordId), Guid.NewGuid()), false);
			Item doll = ItemManager.instance.GetTemplate(new Guid(MagicDoll.DollId)) as Item;
			Assert.False(hero.BuyItem(doll, 1, doll.price));
			Assert.Equal(1000ul, hero.gold);
		}

		static ItemPet BuyDoll(params string[] more)
		{
			string[] lines = { "tap BtnShop", "tap Magic Doll", "tap BtnBuy", "wait 2", "tap Doll Food", "tap BtnBuy", "wait 2" };
			Play(300, lines);
			Play(300, more);
			Play(60, "tap DlgShop(Clone)/BtnClose", "tap BtnMagicDoll", "wait 5", "tap Magic Doll", "wait 2");
			return UIDlgMagicDoll.instance.petItem;
		}

		[Fact]
		public void TheMagicDollFeedsItsHungryDoll()
		{
			ItemPet doll = BuyDoll();
			Pet pet = doll.petInstance;
			Play(30, "tap BtnEquip", "wait 2");
			Assert.True(doll.isEquipped);
			Assert.False(pet.canFeed);

			// A quarter of an hour of hunting makes the equipped doll hungry.
			pet.UpdateHunger(1000f, false);
			Assert.True(pet.canFeed);
			Play(30, "tap BtnFeed", "wait 2");

			Assert.Equal(2, pet.petLevel);
			Assert.Contains(pet.petExp, new[] { 0, 100 });
			Assert.Equal(1f, pet.petHunger);
			Assert.Equal(0, Count(MagicDoll.FoodId));
		}

		[Fact]
		public void TheIncubatorTakesTheDollAndGivesItBack()
		{
			ItemPet doll = BuyDoll("tap Incubator", "tap BtnBuy", "wait 2");
			Pet pet = doll.petInstance;
			Play(30, "tap BtnIngredients", "tap Incubator", "tap BtnIncubate", "wait 2");

			Assert.NotNull(pet.incubator);
			Assert.Equal(0, Count(MagicDoll.IncubatorId));
			Assert.Equal(1, D.selfCharacter.incubatorSlots);
			Assert.False(pet.canIncubate);
			Assert.False(doll.isEquippable);

			// Taken out before its last level, the doll asks first.
			Play(30, "tap BtnExtract", "wait 2", "tap OK", "wait 2");

			Assert.Null(pet.incubator);
			Assert.Equal(0, D.selfCharacter.incubatorSlots);
		}

		[Fact]
		public void TheIncubatedDollGrowsOnItsFood()
		{
			ItemPet doll = BuyDoll("tap Incubator", "tap BtnBuy", "wait 2");
			Pet pet = doll.petInstance;
			Play(30, "tap BtnIngredients", "tap Incubator", "tap BtnIncubate", "wait 2");

			// Left in the incubator an hour ago, as its data would say: hungry, it eats its one food and grows.
			pet.incubatorUpdateTime = NorneFen.Clock.UtcNow.AddHours(-1);
			Play(5, "wait 2");

			Assert.Equal(2, pet.petLevel);
			Assert.Equal(0, Count(MagicDoll.FoodId));
			Assert.True(pet.canFeed);
		}

		/// <summary>The incubator slots listed, by index, and whether each is the one to buy or locked.</summary>
		static string[] IncubatorSlots()
		{
			return UIDlgMagicDoll.instance.incubatorSlots.incubatorSlots.ConvertAll(slot => slot.slotIndex + (slot.expandable ? " buy" : slot.locked ? " locked" : "")).ToArray();
		}

		[Fact]
		public void AnIncubatorSlotIsBoughtAtItsPriceAndRefusedWithoutIt()
		{
			Play(60, "tap BtnMagicDoll", "wait 5");
			Assert.Equal(new[] { "0", "2 locked", "1 buy" }, IncubatorSlots());
			Play(60, "tap BtnExpandSlot", "tap OK", "wait 2");

			Assert.Equal(2, D.selfCharacter.maxIncubatorSlots);
			Assert.Equal(new[] { "0", "1", "2 buy" }, IncubatorSlots());
			Assert.Equal(900ul, D.selfCharacter.gold);

			D.selfCharacter.gold = 199;
			Play(60, "tap BtnExpandSlot", "tap OK", "wait 2");

			Assert.Equal(2, D.selfCharacter.maxIncubatorSlots);
			Assert.Equal(199ul, D.selfCharacter.gold);
			Assert.Equal(CurrencyType.Gold, Assert.IsAssignableFrom<Currency>(DialogManager.instance.topDialog.userData).currencyType);
		}

		[Fact]
		public void ExperienceCarriesOverLevelsAndAFullLastLevelEvolves()
		{
			ItemPet doll = BuyDoll("tap Doll Scroll", "tap BtnBuy", "wait 2");
			Pet pet = doll.petInstance;
			bool success;

			// 350 at level 1 (100 to level 2): 250 at level 2, pinned to its 200, a full bar.
			Assert.True(pet.AddExp(350));
			Assert.Equal(2, pet.petLevel);
			Assert.Equal(200, pet.petExp);
			Assert.True(pet.isMaxLevel);
			Assert.Equal("Doll G1 Lv.MAX", pet.characterName);

			// Without the scroll's count no evolution; with it, one scroll is spent and it succeeds.
			Assert.False(pet.Evolve(null, out success));
			Play(60, "tap BtnEvolve", "wait 10");

			Assert.Equal(2, pet.petGeneration);
			Assert.Equal(1, pet.petLevel);
			Assert.Equal(0, pet.petExp);
			Assert.Equal(0, Count(MagicDoll.ScrollId));

			// The last generation evolves no more.
			pet.AddExp(450);
			Assert.True(pet.isMaxLevel);
			Assert.False(pet.canEvolve);
		}

		[Fact]
		public void AFailedEvolutionFixesTheGeneration()
		{
			ItemPet doll = BuyDoll("tap Doll Scroll", "tap BtnBuy", "wait 2");
			Pet pet = doll.petInstance;
			pet.petEvolutionTable[1].rate = 0f;
			pet.AddExp(300);
			bool success;

			Assert.True(pet.Evolve(ItemManager.instance.defaultPetEvolutionScroll, out success));

			Assert.False(success);
			Assert.Equal(1, pet.petGeneration);
			Assert.True(pet.generationFixed);
			Assert.False(pet.canEvolve);
			Assert.Equal(0, Count(MagicDoll.ScrollId));
		}

		[Fact]
		public void HotTimeBoostsTheDropRatesUntilItEnds()
		{
			Character hero = D.selfCharacter;
			Item scroll = ItemManager.instance.GetTemplate(new Guid(MagicDoll.ScrollId)) as Item;
			Item gold = ItemManager.instance.GetTemplate(new Guid(Shop.GoldId)) as Item;
			Assert.Equal(1f, SceneManager.instance.GetDropRateScale(hero, scroll));

			// The first hot time of the day is free.
			Play(60, "tap BtnHotTime", "tap Start", "wait 2");

			Assert.True(hero.isPlayingHotTime);
			Assert.Equal(1, hero.hotTime_Count);
			Assert.Equal(2f, SceneManager.instance.GetDropRateScale(hero, scroll));
			Assert.Equal(2f, SceneManager.instance.GetDropRateScale(hero, gold));

			// The second costs 10 CC, which the new player has not got.
			Play(60, "tap BtnHotTime", "tap Buy", "wait 2");
			Assert.Equal(1, hero.hotTime_Count);

			try
			{
				NorneFen.Clock.SetTickCountOffset(601000);
				Play(5, "wait 2");

				Assert.False(hero.isPlayingHotTime);
				Assert.Equal(1f, SceneManager.instance.GetDropRateScale(hero, scroll));
			}
			finally
			{
				NorneFen.Clock.SetTickCountOffset(0);
			}
		}

		[Fact]
		public void TheOfficesHotTimeScrollBonusRaisesAScrollsDropDuringAHotTime()
		{
			Character hero = D.selfCharacter;
			Item scroll = ItemManager.instance.GetTemplate(new Guid(ItemCatalogue.ScrollId)) as Item;
			Play(60, "tap BtnHotTime", "tap Start", "wait 2");
			Drop drop = new Drop();
			drop.Setup(scroll, null, null, hero);
			float withoutOffice = drop.dropScale;

			// As the office's level of the hunted scene sets it.
			hero.dungeonOffice.upgradeValue.SetValue(DungeonOfficeFactor.HotTimeScroll, 0.5f);
			drop.Setup(scroll, null, null, hero);

			Assert.Equal(withoutOffice * 1.5f, drop.dropScale, 4);
		}

		[Fact]
		public void ACouponIsSentFromItsFourBoxesOfFour()
		{
			Play(60, "tap BtnCoupon", "wait 2", "type Code1 ABCDE", "type Code2 FGHI", "type Code3 JKLM", "type Code4 NOPQ");

			// A fifth character in a box is refused.
			DlgMultiInput input = Assert.IsType<DlgMultiInput>(DialogManager.instance.topDialog);
			Assert.Equal("ABCD", input.inputFields[0].text);

			Play(60, "tap Send", "wait 5");

			DlgCommon result = Assert.IsAssignableFrom<DlgCommon>(DialogManager.instance.topDialog);
			Assert.Equal("The coupon (DummyCoupon) is redeemed: see your mail.", result.textContent.text);
		}

		[Fact]
		public void AStorePurchaseFailsUnpaidAndGivesItsItemOnceApproved()
		{
			Play(120, "tap BtnCashShop", "tap CC (100)", "tap BtnBuy", "wait 10");

			Assert.Equal(0, D.selfPlayer.cc);
			DlgCommon error = Assert.IsAssignableFrom<DlgCommon>(DialogManager.instance.topDialog);
			Assert.Equal("The purchase failed (PurchasingUnavailable)", error.textContent.text);

			UnityEngine.Purchasing.StandardPurchasingModule.TestApprovePurchase(Shop.CCProductId);
			Play(120, "tap Close", "tap CC (100)", "tap BtnBuy", "wait 10");

			Assert.Equal(100, D.selfPlayer.cc);
			Assert.IsType<UIDlgItemShop>(DialogManager.instance.topDialog);
		}

		[Fact]
		public void TheOfficeUpgradesAFactorAtItsCostAndNotWhileItIsUnpaid()
		{
			Guid ruins = new Guid(global::Play.DungeonOffice.SinkRuinsId);
			TORRILIO.DungeonOffice office = D.selfCharacter.dungeonOffice;

			// 250 kills in the ruins are 2 monster points.
			office.AddMonsterKillCount(ruins, 250);
			Play(60, "tap BtnDungeonOffice", "wait 5", "tap SinkRuins", "tap DropEquipment", "tap BtnUpgrade", "wait 2");

			Assert.Equal(1, office.GetUpgradeLevel(ruins, DungeonOfficeFactor.DropEquipment));
			Assert.Equal(900ul, D.selfCharacter.gold);
			Assert.Equal(0, office.GetMonsterPoint(ruins));

			// Level 2 needs 4 monster points.
			Play(10, "tap BtnUpgrade", "wait 2");

			Assert.Equal(1, office.GetUpgradeLevel(ruins, DungeonOfficeFactor.DropEquipment));
			Assert.Equal(900ul, D.selfCharacter.gold);
		}

		[Fact]
		public void TheOfficeValueFollowsTheLevelUpToItsLast()
		{
			Guid ruins = new Guid(global::Play.DungeonOffice.SinkRuinsId);
			DungeonOfficeManager manager = DungeonOfficeManager.instance;
			TORRILIO.DungeonOffice office = D.selfCharacter.dungeonOffice;

			Assert.Equal(0f, manager.GetUpgradeValue(DungeonOfficeFactor.DropEquipment, 0));
			Assert.Equal(0.2f, manager.GetUpgradeValue(DungeonOfficeFactor.DropEquipment, 2));
			Assert.Equal(0.3f, manager.GetUpgradeValue(DungeonOfficeFactor.DropEquipment, 5));
			Assert.Equal(0f, manager.GetUpgradeValue(DungeonOfficeFactor.MimicTime, 1));

			Assert.Equal(0f, office.GetUpgradeValue(ruins, DungeonOfficeFactor.DropEquipment));
			office.SetUpgradeLevel(ruins, DungeonOfficeFactor.DropEquipment, 2);
			Assert.Equal(0.2f, office.GetUpgradeValue(ruins, DungeonOfficeFactor.DropEquipment));

			// The last level has no next one, whatever the points and gold.
			office.SetUpgradeLevel(ruins, DungeonOfficeFactor.DropEquipment, 3);
			office.AddMonsterKillCount(ruins, 10000);
			Play(60, "tap BtnDungeonOffice", "wait 5", "tap SinkRuins", "tap DropEquipment", "tap BtnUpgrade", "wait 2");

			Assert.Equal(3, office.GetUpgradeLevel(ruins, DungeonOfficeFactor.DropEquipment));
			Assert.Equal(1000ul, D.selfCharacter.gold);
		}

		static VillageLogic EnterVillage()
		{
			Play(600, "tap BtnShop", "tap Helper", "tap BtnBuy", "wait 2", "tap DlgShop(Clone)/BtnClose", "tap BtnVillage", "wait 120");
			return VillageLogic.instance;
		}

		[Fact]
		public void TheVillageLoadsItsOwnersHouse()
		{
			VillageLogic village = EnterVillage();

			Assert.Equal(SceneLogicStatus.Play, village.status);
			Assert.Equal(SceneGroup.Village, D.selfScene.sceneGroup);
			Assert.Same(D.selfPlayer.house, village.house);
			Assert.Same(D.selfPlayer, village.house.player);
		}

		[Fact]
		public void TheHouseIsBuiltAndUpgradedOnItsTimers()
		{
			// A new player's house is a plot not built yet.
			House house = EnterVillage().house;
			Assert.True(house.isBuildable);

			Play(10, "tap BtnBuild", "wait 2");
			Assert.True(house.isBuilding);
			Assert.False(house.isUpgradable);

			Play(10, "tap BtnFinishHouse", "wait 2");
			Assert.Equal(1, house.upgradeLevel);
			Assert.False(house.isBuildable);

			// An upgrade runs on its timer; cancelled, it leaves the level; finished, it raises it.
			Play(10, "tap BtnUpgradeHouse", "wait 2");
			Assert.True(house.isUpgrading);
			Play(10, "tap BtnCancelHouse", "wait 2");
			Assert.False(house.isUpgrading);
			Assert.Equal(1, house.upgradeLevel);
			Play(10, "tap BtnUpgradeHouse", "wait 2", "tap BtnFinishHouse", "wait 2");
			Assert.Equal(2, house.upgradeLevel);
			Assert.Contains("\"House Lv.2\"", Play(2, "screen"));
		}

		[Fact]
		public void AnUpgradeFinishedWhileTheLastLevelIsStoredIsNotLost()
		{
			House house = EnterVillage().house;
			Play(10, "tap BtnBuild", "wait 2", "tap BtnFinishHouse", "wait 2");
			Assert.Equal(1, house.upgradeLevel);

			// The new level is stored a second after an upgrade ends; a second upgrade ends before that.
			house.upgradeDuration = 1f;
			Play(120, "tap BtnUpgradeHouse", "wait 2", "tap BtnFinishHouse", "tap BtnUpgradeHouse", "wait 2", "tap BtnFinishHouse", "wait 90");
			Assert.Equal(3, house.upgradeLevel);
		}

		[Fact]
		public void AnNPCTakesTheSlotAndItsUpgradeIsCancelledOrFinishedNow()
		{
			NPCSlot slot = EnterVillage().npcSlot;
			Play(60, "tap BtnSelectNPC", "tap Helper", "tap BtnSelect", "wait 5");
			NPC npc = slot.npc;
			Assert.Equal("Helper", npc.templateName);
			Assert.Same(slot, npc.npcSlot);

			// The layout shows its state and level as they change.
			Assert.Contains("\"Upgrading True\"", Play(10, "tap BtnUpgradeNPC", "wait 2", "screen"));
			Assert.False(npc.isUpgradable);
			Assert.Contains("\"Upgrading False\"", Play(10, "tap BtnCancelNPC", "wait 2", "screen"));
			Assert.True(npc.isUpgradable);

			string screen = Play(10, "tap BtnUpgradeNPC", "wait 2", "tap BtnFinishNPC", "wait 2", "screen");
			Assert.Contains("\"Upgrading False\"", screen);
			Assert.Contains("\"Lv.2\"", screen);
			Assert.Null(npc.upgradeTimer);
			Assert.Equal(2, npc.upgradeLevel);
		}

		[Fact]
		public void ThePlacedNPCComesBackAndTheSmithCraftsFromHisSlot()
		{
			NPCSlot slot = EnterVillage().npcSlot;
			Play(60, "tap BtnSelectNPC", "tap Helper", "tap BtnSelect", "wait 5");
			NPC helper = slot.npc;
			Assert.Contains(helper, D.selfPlayer.npcs);

			Play(600, "tap BtnTown", "wait 120", "tap BtnVillage", "wait 120");

			Assert.Same(helper, VillageLogic.instance.npcSlot.npc);
			Assert.Contains("\"Helper\"", Play(2, "screen"));

			// The smith takes the slot, and crafts in his own slots.
			Play(60, "tap BtnSelectNPC", "tap Smith", "tap BtnSelect", "wait 5", "tap BtnCraftNPC", "wait 2");
			NPC smith = VillageLogic.instance.npcSlot.npc;
			Assert.Equal(new[] { smith }, D.selfPlayer.npcs);
			Assert.Same(smith.craftItemSlots, Assert.IsType<UIDlgCraftItem>(DialogManager.instance.topDialog).itemExchangeSlots);
		}
	}
}
