// The magic doll: the doll item (ItemPet) and the pet it carries, its food, the incubator and the
// doll scroll that evolves it, all sold in the shop; the incubator slots' prices; the magic doll
// dialog with its bag, slots and buttons; the UI item template that the dialog's slots show.
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class MagicDoll
	{
		public const string DollId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1402";
		public const string PetId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1403";
		public const string FoodId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1404";
		public const string IncubatorId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1405";
		public const string ScrollId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1406";

		public const string Dialog = "MagicDoll";
		public const string UIItemType = ItemDialogs.ItemCommon;

		static readonly string[,] sEnglish =
		{
			{ "Format/MagicDollName", "{0} G{1} Lv.{2}" },
			{ "Format/MagicDollName(MaxLevel)", "{0} G{1} Lv.MAX" },
			{ "Dialog/MagicDoll/Message/Hungry", "I'm hungry!" },
			{ "Dialog/MagicDoll/Message/Hungry(DoubleExp)", "I'm very hungry!" },
			{ "Dialog/MagicDoll/Message/GainedExp", "Yummy!" },
			{ "Dialog/MagicDoll/Message/GainedDoubleExp", "Yummy! Double experience!" },
			{ "Dialog/MagicDoll/Message/ConfirmExtract", "Take the doll out of the incubator before its last level?" },
			{ "Dialog/MagicDoll/Message/NotEnoughFood", "Not enough food" },
			{ "Dialog/MagicDoll/Message/NotEnoughScroll", "Not enough doll scrolls" },
			{ "Dialog/Incubator/BuySlot/Title", "Incubator slot" },
			{ "Dialog/Incubator/BuySlot/Message", "Buy one more incubator slot?" },
		};

		/// <summary>The doll, its pet, food, incubator and scroll; the defaults the item manager hands out.</summary>
		public static void AddItems(TORRILIO.ItemManager items)
		{
			ItemPet doll = Shop.ShopItem<ItemPet>(items, "Magic Doll", DollId, 500);
			doll.equipSlot = EquipSlot.Pet;
			doll.gameObject.AddComponent<ItemFactorContainer>();
			doll.SetupComponents();
			doll.petTemplate = NewPet(items.transform.parent.GetComponentInChildren<TORRILIO.CharacterManager>());

			ItemPetFood food = Shop.ShopItem<ItemPetFood>(items, "Doll Food", FoodId, 10);
			food.petExp = 100;
			Set(food, "_maxStackCount", 99);
			items.defaultPetFood = food;

			ItemIncubator incubator = Shop.ShopItem<ItemIncubator>(items, "Incubator", IncubatorId, 50);
			incubator.hungerSpeed = 2f;
			Set(incubator, "_maxStackCount", 99);

			ItemIngredient scroll = Shop.ShopItem<ItemIngredient>(items, "Doll Scroll", ScrollId, 100);
			scroll.ingredientInfo.ingredientType = ItemIngredientType.DollScroll;
			Set(scroll, "_maxStackCount", 99);
			scroll.hotTimeDropRateScale = 2f;
			items.defaultPetEvolutionScroll = scroll;
		}

		/// <summary>
		/// The pet a doll carries: two generations of two levels each (the experience each level
		/// needs, by generation and level), and a sure evolution for one scroll.
		/// </summary>
		static Pet NewPet(TORRILIO.CharacterManager characters)
		{
			Pet pet = Templates.Template<Pet>("Doll", PetId);
			pet._templateName = "Doll";
			pet.levelFactors.Add(new LevelFactor { MaxHP = 50f, MoveSpeed = 4f });
			pet.petExpTable.Add(new Pet.LevelExp());
			pet.petExpTable.Add(new Pet.LevelExp { exps = { 0, 100, 200 } });
			pet.petExpTable.Add(new Pet.LevelExp { exps = { 0, 150, 300 } });
			pet.petEvolutionTable.Add(new Pet.EvolutionData());
			pet.petEvolutionTable.Add(new Pet.EvolutionData { rate = 1f, itemCount = 1 });

			GameObject go = pet.gameObject;
			CharacterActor actor = go.AddComponent<CharacterActor>();
			actor._actorResRef.resourcePath = Characters.ActorRes("Actors/Doll");
			go.AddComponent<PetController>();
			Add<LevelContainer>(go);
			Add<FactorContainer>(go);
			characters.templatePrefabs.Add(pet);
			return pet;
		}

		public static void AddManagers(GameObject root)
		{
			TORRILIO.CharacterManager characters = root.GetComponentInChildren<TORRILIO.CharacterManager>();
			characters.incubatorSlotPrices = Child(characters.gameObject, "IncubatorSlotPrices").AddComponent<CurrencyList>();
			characters.incubatorSlotPrices.currencyList.Add(new Currency());
			characters.incubatorSlotPrices.currencyList.Add(new Currency(CurrencyType.Gold, 100));
			characters.incubatorSlotPrices.currencyList.Add(new Currency(CurrencyType.Gold, 200));

			root.GetComponentInChildren<DialogManager>().dialogPrefabs.Add(NewDialog());
			Localization.AddTexts(root, sEnglish);
		}

		public static void AddTownButtons(GameObject layout)
		{
			Child(layout, "BtnMagicDoll").AddComponent<BtnOpenDialog>().dialogType = Dialog;
		}


		/// <summary>
		/// The magic doll dialog: the pet shown (name, experience, message), the bag of dolls and
		/// ingredients, the food, incubator and scroll slots, the actions, and the incubator slots
		/// with the one to buy.
		/// </summary>
		static UIDlgMagicDoll NewDialog()
		{
			UIDlgMagicDoll dialog = Dialogs.NewCommon<UIDlgMagicDoll>(Dialog);
			GameObject go = dialog.gameObject;
			Bind(Text(go, "Pet"), dialog, "pet.characterName");
			Bind(Text(go, "Exp"), dialog, "pet.petExpDisplay").GetComponent<NorneFen.UI.DataDisplayer>().prefixes.Add("EXP ");
			Bind(Text(go, "Message"), dialog, "petMessage").GetComponent<NorneFen.UI.DataDisplayer>().displayType = NorneFen.UI.DataDisplayer.DisplayType.Localized;

			TORRILIO.UIItemBag bag = Child(go, "Bag").AddComponent<TORRILIO.UIItemBag>();
			bag.skipEmpty = true;
			((DlgItemBag)dialog).uiItemBag = bag;
			TORRILIO.UIItemBagItem slot = List<TORRILIO.UIItemBagItem>(bag, "Slot");
			Button button = Button(slot.gameObject, "BtnSlot", slot, "OnClickItem");
			Bind(Text(button.gameObject, "Name"), slot, "item.templateName");
			// An empty slot of the bag is hidden.
			DataToggler toggler = button.gameObject.AddComponent<DataToggler>();
			toggler.dataContainer = slot;
			toggler.dataName = "item";

			dialog.foodSlotParent = Text(go, "Food", "Food:").transform;
			dialog.incubatorSlotParent = Text(go, "IncubatorSlot", "Incubator:").transform;
			dialog.evolutionSlotParent = Text(go, "Scroll", "Scroll:").transform;

			Button(go, "BtnDolls", dialog, "OnClickPetBag");
			Button(go, "BtnIngredients", dialog, "OnClickIngredients");
			Button(go, "BtnEquip", dialog, "OnClickEquip");
			Button(go, "BtnUnequip", dialog, "OnClickUnequip");
			Button(go, "BtnFeed", dialog, "OnClickFeed");
			Button(go, "BtnIncubate", dialog, "OnClickIncubate");
			Button(go, "BtnExtract", dialog, "OnClickExtract");
			Button(go, "BtnEvolve", dialog, "OnClickEvolve");

			dialog.incubatorSlots = Child(go, "Incubators").AddComponent<UIIncubatorSlots>();
			// A row of the incubator slots: the owned ones, then the locked ones and the one to buy.
			UIIncubatorSlot row = Child(dialog.incubatorSlots.gameObject, "Slot").AddComponent<UIIncubatorSlot>();
			row.uiItemParent = row.transform;
			foreach (string state in new[] { "expandable", "locked" })
			{
				DataToggler shown = Text(row.gameObject, state, state == "locked" ? "Locked" : "Buy").gameObject.AddComponent<DataToggler>();
				shown.dataContainer = row;
				shown.dataName = state;
				shown.targetValue = "True";
			}
			row.gameObject.SetActive(false);
			dialog.incubatorSlots.incubatorSlot = row;
			Button(dialog.incubatorSlots.gameObject, "BtnExpandSlot", dialog.incubatorSlots, "ExpandSlot");
			return dialog;
		}
	}
}
