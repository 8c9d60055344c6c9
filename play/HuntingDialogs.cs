// The dialogs of the hunting jobs, as the dialog manager's prefabs: the scene selection with its
// scene list and the selected scene's information.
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

		public static void Add(DialogManager manager)
		{
			manager.dialogPrefabs.Add(NewSelectScene());
			manager.dialogPrefabs.Add(NewAutoTeleport());
			manager.dialogPrefabs.Add(NewCombatHistory());
		}

		/// <summary>
		/// The scene selection: the floors of the groups asked for, each with its name and an
		/// enter button, and the selected floor's information.
		/// </summary>
		static UIDlgSelectScene NewSelectScene()
		{
			UIDlgSelectScene dialog = Dialogs.NewCommon<UIDlgSelectScene>(SelectScene);
			dialog.uiTemplateList = Child(dialog.gameObject, "SceneList").AddComponent<UITemplateList>();
			UISceneListItem item = List<UISceneListItem>(dialog.uiTemplateList, "Scene");
			Bind(Text(Button(item.gameObject, "BtnEnter", item, "OnClickEnter").gameObject, "Name"), item, "template.templateName");
			dialog.sceneItems = Child(dialog.gameObject, "SceneInfo").AddComponent<UISceneInfoItems>();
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

		/// <summary>A button that opens a dialog of the dialog manager.</summary>
		public static BtnOpenDialog Open(GameObject parent, string name, string dialogType)
		{
			BtnOpenDialog button = Child(parent, name).AddComponent<BtnOpenDialog>();
			button.dialogType = dialogType;
			return button;
		}
	}
}
