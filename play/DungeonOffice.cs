// The dungeon office: the one factor it upgrades (the equipment drops) with its value by level,
// the scene group where it applies, the dungeon floor whose requirements price each level (gold
// and monster points), and the office's dialog: the scene groups, a row for each factor and the
// chosen factor's detail with the upgrade button.
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class DungeonOffice
	{
		public const string SinkRuinsId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1410";
		public const string Dialog = "DungeonOffice";

		static readonly string[,] sEnglish =
		{
			{ "DungeonOffice/Item/DropEquipment/Name", "Equipment drops" },
		};

		public static void AddManagers(GameObject root)
		{
			DungeonOfficeManager office = root.GetComponentInChildren<DungeonOfficeManager>();
			office.availableSceneGroups.Add(SceneGroup.SinkRuins);
			office.upgradeItems.Add(new DungeonOfficeManager.UpgradeItem { factor = DungeonOfficeFactor.DropEquipment, valueList = { 0.1f, 0.2f, 0.3f } });

			root.GetComponentInChildren<TORRILIO.SceneManager>().templatePrefabs.Add(NewSinkRuins());
			root.GetComponentInChildren<DialogManager>().dialogPrefabs.Add(NewDialog());
			Localization.AddTexts(root, sEnglish);
		}

		public static void AddTownButtons(GameObject layout)
		{
			Child(layout, "BtnDungeonOffice").AddComponent<BtnOpenDialog>().dialogType = Dialog;
		}

		/// <summary>
		/// The first floor of the sink ruins, as far as the office reads it: its three levels of
		/// equipment drops cost 100, 200 and 300 gold and 2, 4 and 6 monster points.
		/// </summary>
		static TORRILIO.Scene NewSinkRuins()
		{
			TORRILIO.Scene scene = Templates.Template<TORRILIO.Scene>("SinkRuins1", SinkRuinsId);
			scene._templateName = "SinkRuins1";
			scene.sceneGroup = SceneGroup.SinkRuins;
			scene.floorNumber = 1;
			scene.dungeonOfficeRequirements = scene.gameObject.AddComponent<DungeonOfficeRequirements>();
			scene.dungeonOfficeRequirements.requirements.Add(new DungeonOfficeRequirements.FactorRequirements
			{
				factor = DungeonOfficeFactor.DropEquipment,
				baseItemRef = Items.Referer(Shop.GoldId, 100),
				deltaCount = 100,
				maxLevel = 3,
			});
			scene.dungeonOfficeRequirements.Setup();
			return scene;
		}

		static UIDlgDungeonOffice NewDialog()
		{
			UIDlgDungeonOffice dialog = Dialogs.NewCommon<UIDlgDungeonOffice>(Dialog);
			GameObject go = dialog.gameObject;

			dialog.uiSceneGroupTemplate = Child(go, "SceneGroup").AddComponent<UISceneGroup>();
			Button group = Button(dialog.uiSceneGroupTemplate.gameObject, "BtnSceneGroup", dialog.uiSceneGroupTemplate, "OnClick");
			Bind(Text(group.gameObject, "Name"), dialog.uiSceneGroupTemplate, "sceneGroup");

			dialog.uiFactorTemplate = Child(go, "Factor").AddComponent<UIDungeonOfficeFactor>();
			Button factor = Button(dialog.uiFactorTemplate.gameObject, "BtnFactor", dialog.uiFactorTemplate, "OnClick");
			Bind(Text(factor.gameObject, "Name"), dialog.uiFactorTemplate, "factor");

			UIDungeonOfficeFactor detail = dialog.uiFactorDetail = Child(go, "Detail").AddComponent<UIDungeonOfficeFactor>();
			Bind(Text(detail.gameObject, "Name"), detail, "upgradeItem.itemName");
			Bind(Text(detail.gameObject, "Level"), detail, "currentLevel").GetComponent<DataDisplayer>().prefixes.Add("Lv.");
			Bind(Text(detail.gameObject, "Next"), detail, "nextPercent").GetComponent<DataDisplayer>().prefixes.Add("Next +");
			Bind(Text(detail.gameObject, "MonsterPoints"), detail, "currentMonsterPoint").GetComponent<DataDisplayer>().prefixes.Add("Monster points ");
			Bind(Text(detail.gameObject, "NeededPoints"), detail, "requirements.monsterPoint").GetComponent<DataDisplayer>().prefixes.Add("Needs monster points ");
			Bind(Text(detail.gameObject, "NeededItem"), detail, "requiredItem.templateName").GetComponent<DataDisplayer>().prefixes.Add("Needs ");
			Bind(Text(detail.gameObject, "NeededCount"), detail, "requiredItemRef.itemCount").GetComponent<DataDisplayer>().prefixes.Add("x");
			Button(go, "BtnUpgrade", dialog, "OnClickUpgrade");
			return dialog;
		}
	}
}
