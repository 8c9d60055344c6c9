// The dialogs of the hunting jobs, as the dialog manager's prefabs: the scene selection with its
// scene list and the selected scene's information and tickets.
using NorneFen;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class HuntingDialogs
	{
		public const string SelectScene = "SelectScene";
		public const string AutoTeleport = "AutoTeleport";
		public const string CombatHistory = "CombatHistory";
		public const string MonsterInfo = "MonsterInfo";

		static UIDlgMonsterInfo sMonsterInfo;

		/// <summary>
		/// The monster guide lists the character manager's templates, and each drop of the chosen
		/// monster as a UI template of the UI manager: the item's name.
		/// </summary>
		public static void SetMonsterManager(NorneFen.Manager characters, UIManager ui)
		{
			sMonsterInfo.uiMonsterList.templateManager = characters;
			TORRILIO.UIItem drop = UnityPlayer.NewPrefab("Drop").AddComponent<TORRILIO.UIItem>();
			drop.uiTemplateType = sMonsterInfo.uiItemType = "Item.Drop";
			Bind(Text(drop.gameObject, "Name"), drop, "item.templateName");
			ui.uiTemplatePrefabs.Add(drop);
		}

		public static void Add(DialogManager manager)
		{
			manager.dialogPrefabs.Add(NewSelectScene());
			manager.dialogPrefabs.Add(NewAutoTeleport());
			manager.dialogPrefabs.Add(NewCombatHistory());
			manager.dialogPrefabs.Add(NewMonsterInfo());
			manager.dialogPrefabs.Add(Skills.NewDialog());
		}

		/// <summary>
		/// The scene selection: the floors of the groups asked for, each with its name and an
		/// enter button, and the selected floor's information and tickets, with the buttons that
		/// trade the tickets for the floor's rewards.
		/// </summary>
		static UIDlgSelectScene NewSelectScene()
		{
			UIDlgSelectScene dialog = Dialogs.NewCommon<UIDlgSelectScene>(SelectScene);
			dialog.uiTemplateList = Child(dialog.gameObject, "SceneList").AddComponent<UITemplateList>();
			UISceneListItem item = List<UISceneListItem>(dialog.uiTemplateList, "Scene");
			Bind(Text(Button(item.gameObject, "BtnEnter", item, "OnClickEnter").gameObject, "Name"), item, "template.templateName");
			dialog.sceneItems = Child(dialog.gameObject, "SceneInfo").AddComponent<UISceneInfoItems>();
			Bind(Text(dialog.gameObject, "Selected"), dialog, "selectedScene.templateName").GetComponent<DataDisplayer>().prefixes.Add("Selected: ");
			Button(dialog.gameObject, "BtnMonsterInfo", dialog, "OnClickMonsterInfo");
			Bind(Text(dialog.gameObject, "MonsterTickets"), dialog, "displayMonsterTicket").GetComponent<DataDisplayer>().prefixes.Add("Monster tickets ");
			Button(dialog.gameObject, "BtnRewardMonsterTicket", dialog, "OnClickRewardMonsterTicket");
			Bind(Text(dialog.gameObject, "PkTickets"), dialog, "displayPkTicket").GetComponent<DataDisplayer>().prefixes.Add("PK tickets ");
			Button(dialog.gameObject, "BtnRewardPkTicket", dialog, "OnClickRewardPkTicket");
			return dialog;
		}

		/// <summary>After the boss: the next floor, and the way there or back to town.</summary>
		static UIDlgAutoTeleport NewAutoTeleport()
		{
			UIDlgAutoTeleport dialog = Dialogs.NewCommon<UIDlgAutoTeleport>(AutoTeleport);
			Bind(Text(dialog.gameObject, "NextScene"), dialog, "nextScene.templateName");
			Button(dialog.gameObject, "BtnMoveToNext", dialog, "OnClickMoveToNext");
			Button(dialog.gameObject, "BtnMoveToTown", dialog, "OnClickMoveToTown");
			return dialog;
		}

		/// <summary>The combat history: each event's result, scene and opponent (a monster's kind, a player's name).</summary>
		static UIDlgCombatHistory NewCombatHistory()
		{
			UIDlgCombatHistory dialog = Dialogs.NewCommon<UIDlgCombatHistory>(CombatHistory);
			dialog.uiCombatHistory = Child(dialog.gameObject, "Events").AddComponent<UICombatHistory>();
			UICombatHistoryItem item = List<UICombatHistoryItem>(dialog.uiCombatHistory, "Event");
			item.uiItemType = string.Empty;
			Bind(Text(item.gameObject, "Result"), item, "combatEvent.result");
			Bind(Text(item.gameObject, "Scene"), item, "combatEvent.scene.templateName");
			Bind(Text(item.gameObject, "Opponent"), item, "combatEvent.vsCharacter.templateName");
			Bind(Text(item.gameObject, "OpponentName"), item, "combatEvent.vsCharacterName");
			return dialog;
		}

		/// <summary>The monster guide: the monsters of the chosen floor, and the one tapped with its kills.</summary>
		static UIDlgMonsterInfo NewMonsterInfo()
		{
			UIDlgMonsterInfo dialog = sMonsterInfo = Dialogs.NewCommon<UIDlgMonsterInfo>(MonsterInfo);
			dialog.sceneSelector = Child(dialog.gameObject, "Area").AddComponent<UnityEngine.UI.Dropdown>();
			dialog.sceneSelector.onValueChanged.AddPersistentListener(dialog, "OnChangeSceneGroup");
			dialog.floorSelector = Child(dialog.gameObject, "Floor").AddComponent<UnityEngine.UI.Dropdown>();
			dialog.itemListParent = Child(dialog.gameObject, "Drops").transform;
			dialog.uiMonsterList = Child(dialog.gameObject, "Monsters").AddComponent<UITemplateList>();
			dialog.uiMonsterList.initListOnStart = false;
			UICharacterListItem item = List<UICharacterListItem>(dialog.uiMonsterList, "Monster");
			Bind(Text(Button(item.gameObject, "BtnMonster", item, "OnClickItem").gameObject, "Name"), item, "template.templateName");
			Bind(Text(dialog.gameObject, "Selected"), dialog, "monster.templateName");
			Bind(Text(dialog.gameObject, "KillCount"), dialog, "killCount");
			return dialog;
		}

		/// <summary>A button that opens a dialog of the dialog manager.</summary>
		public static BtnOpenDialog Open(GameObject parent, string name, string dialogType)
		{
			BtnOpenDialog button = Child(parent, name).AddComponent<BtnOpenDialog>();
			button.dialogType = dialogType;
			return button;
		}
	}
}
