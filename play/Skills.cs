// The skill and the potion shortcuts of the hunting: the skill template (a strike that hits its
// target three times as hard) and the skill item that carries it, the hero's bar of HP potion
// shortcuts that its first auto slot uses, the skill dialog that equips the skill in a slot, and
// the hunting layout's skill slot and the bag's potion bar.
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Skills
	{
		public const string StrikeId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1240";
		public const string StrikeItemId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1241";
		public const string Dialog = "Skill";

		/// <summary>The skill, in the skill manager, and the skill item that casts it.</summary>
		public static void AddTemplates(GameObject root)
		{
			SkillAttack strike = Templates.Template<SkillAttack>("PowerStrike", StrikeId);
			strike._templateName = "PowerStrike";
			strike.animName = "Skill";
			strike.checkAttackable = true;
			strike.checkTargetRange = true;
			Set(strike, "_coolTime", 5f);
			Set(strike.coolTimer, "_timerGroup", "Skill.PowerStrike");
			strike.skillFactor.DamageScale = 3f;
			strike.skillFactor.MP = 10f;
			root.GetComponentInChildren<SkillManager>().templatePrefabs.Add(strike);

			TORRILIO.ItemManager items = root.GetComponentInChildren<TORRILIO.ItemManager>();
			ItemSkill item = Items.Item<ItemSkill>(items, "PowerStrike", StrikeItemId, 100);
			item.skillTemplate = strike;
		}

		/// <summary>
		/// The hero's skill item, and its bar of HP potion shortcuts (the potions of its inventory),
		/// which its first auto slot uses at a third of its HP.
		/// </summary>
		public static void SetupHero(TORRILIO.Character hero)
		{
			hero.defaultItems.Add(Items.Referer(StrikeItemId));
			ShortcutSlots bar = Add<ShortcutSlots>(hero.gameObject);
			bar.slotsName = "ShortcutSlotsHP";
			bar.columns = 1;
			TORRILIO.ItemShortcutSlot potion = Child(bar.gameObject, "PotionShortcut").AddComponent<TORRILIO.ItemShortcutSlot>();
			potion.itemShortcut.templateId = Items.PotionId;
			potion.itemShortcut.itemBag = System.Array.Find(hero.GetComponentsInChildren<TORRILIO.ItemBag>(), bag => bag.bagName == ItemBagType.ItemInventory.ToString());
			bar.candidates.Add(new ShortcutComponent { shortcutComponent = potion });
			bar.defaultShortcuts.Add(new ShortcutComponent { shortcutComponent = potion });
			hero.shortcutSlotsHP = bar;
			hero.autoItemSlot1.shortcutSlots = bar;
			hero.autoItemSlot1.rateToCheck = 0.3f;
		}

		/// <summary>
		/// The skill dialog: the skill items of the inventory (its tab), and the four skill slots; a
		/// tap on an item, then on a slot, equips it.
		/// </summary>
		public static UIDlgSkill NewDialog()
		{
			UIDlgSkill dialog = Dialogs.NewCommon<UIDlgSkill>(Dialog);
			dialog.toggleTabs = Child(dialog.gameObject, "Tabs").AddComponent<ToggleTabs>();
			dialog.uiEnchantItem = Child(dialog.gameObject, "Enchant").AddComponent<UIEnchantItem>();
			Button(dialog.gameObject, "BtnItemInventory", dialog, "OnClickItemInventory");
			((DlgItemBag)dialog).uiItemBag = ItemDialogs.Bag(dialog.gameObject, "Bag");
			for (SkillSlot slot = SkillSlot.Slot_0; slot < SkillSlot.Max; slot++)
			{
				UIEquipSlot equipSlot = Child(dialog.gameObject, slot.ToString()).AddComponent<UIEquipSlot>();
				equipSlot.equipSlot = slot.ToString();
				equipSlot.uiTemplateType = ItemDialogs.ItemCommon;
				dialog.equipSlotList.Add(equipSlot);
			}
			return dialog;
		}

		/// <summary>The hunting layout's skill slot: a tap casts the skill equipped in the first slot.</summary>
		public static void AddToLayout(GameObject layout)
		{
			UISkillSlot skill = Child(layout, "SkillSlot").AddComponent<UISkillSlot>();
			skill.equipSlot = SkillSlot.Slot_0.ToString();
			skill.uiTemplateType = ItemDialogs.ItemCommon;
			skill.castSkill = true;
			skill.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(skill, "OnClickSlot");
		}

		/// <summary>
		/// The bag's bar of HP potion shortcuts, which the bag binds to its character's: a tap on a
		/// shortcut uses a potion.
		/// </summary>
		public static UIShortcutSlots ShortcutBar(GameObject dialog)
		{
			UIShortcutSlots bar = Child(dialog, "ShortcutsHP").AddComponent<UIShortcutSlots>();
			UIShortcutSlotsItem shortcut = List<UIShortcutSlotsItem>(bar, "Shortcut");
			shortcut.useShortcutOnClick = true;
			Bind(Text(Button(shortcut.gameObject, "BtnPotion", shortcut, "OnClickItem").gameObject, "Count"), shortcut, "shortcutItem.shortcutCount");
			return bar;
		}
	}
}
