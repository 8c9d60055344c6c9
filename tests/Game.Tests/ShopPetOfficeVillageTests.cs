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
	public class ShopPetOfficeVillageTests : IDisposable
	{
		readonly string mDataPath = Path.Combine(Path.GetTempPath(), "Game.Tests-shop-" + Guid.NewGuid());

		public ShopPetOfficeVillageTests()
		{
			UnityPlayer.Reset();
			UnityPlayer.persistentDataPath = mDataPath;
			FirstScene.Load();
			Play(600, "tap BtnServer", "type InputField Heroine", "tap OK", "wait 120");
		}

		public void Dispose()
		{
			UnityPlayer.Reset();
			Directory.Delete(mDataPath, true);
		}

		static void Play(int frames, params string[] lines)
		{
			UnityPlayer.input = new StringReader(string.Join("\n", lines));
			UnityPlayer.Run(frames);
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
	}
}
