// The popup events under the event manager (the help pages the game throws, the level-up), their
// dialogs, the help dialog with its tabs and the town's button that opens it, the reward dialog
// with the item view it lists, and the notification manager.
using NorneFen;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Events
	{
		public const string Help = "Help";
		public const string EventLevelUp = "EventLevelUp";
		public const string EventCommon = "EventCommon";
		public const string RewardItem = "RewardItem";
		public const string RewardItemView = ItemDialogs.ItemReward;

		/// <summary>The help pages, in the order of the help dialog's tabs (the tab indices the throwers give).</summary>
		static readonly string[] sHelpPages = { "Hunting", "Auto", "PvP", "GoldRank" };

		static readonly string[,] sEnglish =
		{
			{ "Dialog/Help/Title", "Help" },
			{ "Help/Hunting", "Hunt monsters in the ruins: they drop gold and items." },
			{ "Help/GoldRank", "The gold tournament ranks the gold you gather in a week." },
			{ "Help/Auto", "Your character hunts on while you are away." },
			{ "Help/PvP", "Other players may attack you here." },
			{ "Event/LevelUp", "Level up!" },
			{ "Event/LoginSNS", "Link your account to keep your character." },
			{ "Dialog/RewardItem/Title", "Reward" },
			{ "Stats/MaxHP", "Max HP" },
			{ "Stats/MaxMP", "Max MP" },
			{ "Stats/PhysicalDamage", "Damage" },
			{ "Stats/PhysicalDefense", "Defense" },
			{ "Stats/Accuracy", "Accuracy" },
			{ "Stats/Luck", "Luck" },
		};

		public static void Add(GameObject root)
		{
			Localization.AddTexts(root, sEnglish);

			EventManager events = root.GetComponentInChildren<EventManager>();
			for (int i = 0; i < sHelpPages.Length; i++)
			{
				PopupEventHelp help = Child(events.gameObject, "Help." + sHelpPages[i]).AddComponent<PopupEventHelp>();
				help.dialogThrow = Help;
				help.tabIndex = i;
			}
			Child(events.gameObject, "LevelUp").AddComponent<PopupEventLevelUp>().dialogThrow = EventLevelUp;
			PopupEventCommon loginSNS = Child(events.gameObject, "LoginSNS").AddComponent<PopupEventCommon>();
			loginSNS.eventType = PopupEventCommon.EventType.LoginSNS;
			loginSNS.dialogThrow = EventCommon;
			loginSNS.throwMessage = "Event/LoginSNS";

			DialogManager dialogs = root.GetComponentInChildren<DialogManager>();
			dialogs.dialogPrefabs.Add(NewHelp());
			dialogs.dialogPrefabs.Add(NewLevelUp());
			dialogs.dialogPrefabs.Add(NewEventCommon());
			dialogs.dialogPrefabs.Add(NewRewardItem());

			// The notifications' stand-in has no push service, so no registration id ever comes:
			// the sign-in's system check does not wait for one.
			Add<NotificationManager>(root);
			root.GetComponentInChildren<NorneFen.AuthProcess_SystemCheck>().notificationIdTimeout = 0f;
		}

		/// <summary>The town's help button, on the hunting page.</summary>
		public static void AddTownButtons(GameObject layout)
		{
			Child(layout, "BtnHelp").AddComponent<UIBtnOpenHelp>().dialogType = Help;
		}

		/// <summary>The help dialog: a tab for each page, each page a text.</summary>
		static UIDlgHelp NewHelp()
		{
			UIDlgHelp dialog = Dialogs.NewCommon<UIDlgHelp>(Help);
			Social.Localized(dialog.textTitle, "Dialog/Help/Title");
			dialog.toggleTabs = Child(dialog.gameObject, "Tabs").AddComponent<ToggleTabs>();
			for (int i = 0; i < sHelpPages.Length; i++)
			{
				Toggle toggle = Child(dialog.toggleTabs.gameObject, "Tab" + sHelpPages[i]).AddComponent<Toggle>();
				toggle.isOn = i == 0;
				GameObject page = Social.Localized(Text(dialog.gameObject, "Page" + sHelpPages[i]), "Help/" + sHelpPages[i]).gameObject;
				page.SetActive(i == 0);
				ToggleTabs.Tab tab = new ToggleTabs.Tab { toggle = toggle };
				tab.panelList.Add(page);
				dialog.toggleTabs.tabList.Add(tab);
			}
			return dialog;
		}

		/// <summary>The level-up notice: the new level and the stats it changed, shown for a while.</summary>
		static UIDlgEventLevelUp NewLevelUp()
		{
			UIDlgEventLevelUp dialog = Dialogs.NewCommon<UIDlgEventLevelUp>(EventLevelUp);
			Social.Localized(dialog.textTitle, "Event/LevelUp");
			dialog.duration = 3f;
			Bind(Text(dialog.gameObject, "Level"), dialog, "level");
			Bind(Text(dialog.gameObject, "Stats"), dialog, "levelUpFactors");
			Bind(Text(dialog.gameObject, "OldValues"), dialog, "levelUpOldValues");
			Bind(Text(dialog.gameObject, "NewValues"), dialog, "levelUpNewVaules");
			return dialog;
		}

		/// <summary>The notice of a common event, with the button that acts on it.</summary>
		static UIDlgEventCommon NewEventCommon()
		{
			UIDlgEventCommon dialog = Dialogs.NewCommon<UIDlgEventCommon>(EventCommon);
			Button(dialog.gameObject, "BtnEvent", dialog, "OnClickButton");
			return dialog;
		}

		/// <summary>The reward dialog: the items received, listed for a while.</summary>
		static UIDlgRewardItem NewRewardItem()
		{
			UIDlgRewardItem dialog = Dialogs.NewCommon<UIDlgRewardItem>(RewardItem);
			Social.Localized(dialog.textTitle, "Dialog/RewardItem/Title");
			dialog.itemParent = Child(dialog.gameObject, "Items").transform;
			dialog.uiItemType = RewardItemView;
			dialog.tweenItems = false;
			dialog.closeDelay = 1f;
			return dialog;
		}
	}
}
