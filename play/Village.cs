// The village: the Unity scene "Village" (its scene logic, camera, ground and layout) and the
// game's village scene template, whose level is that Unity scene; the house (the village's
// structure, with its NPC slot) and the helper NPC with the item that brings it, sold in the
// shop; the NPC selection dialog; the town's portal to the village.
using NorneFen;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Village
	{
		/// <summary>The Unity scene's name, as the build lists it.</summary>
		public const string Name = "Village";

		public const string VillageId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1420";
		public const string NPCId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1421";
		public const string HelperId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1422";
		public const string HouseId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1423";

		public const string SelectNPCDialog = "SelectNPC";

		/// <summary>The helper's item, which brings the NPC; the NPC itself, who upgrades up to level 3.</summary>
		public static void AddItems(TORRILIO.ItemManager items)
		{
			NPC npc = Templates.Template<NPC>("Helper", NPCId);
			npc._templateName = "Helper";
			npc.levelFactors.Add(new LevelFactor { MaxHP = 50f, MoveSpeed = 4f });
			Set(npc, "_maxUpgradeLevel", 3);
			Set(npc, "_upgradeTimes", new System.Collections.Generic.List<float> { 0f, 60f, 120f });
			npc.gameObject.AddComponent<CharacterActor>()._actorResRef.resourcePath = Characters.ActorRes("Actors/Helper");
			Add<LevelContainer>(npc.gameObject);
			Add<FactorContainer>(npc.gameObject);
			items.transform.parent.GetComponentInChildren<TORRILIO.CharacterManager>().templatePrefabs.Add(npc);

			ItemNPC helper = Shop.ShopItem<ItemNPC>(items, "Helper", HelperId, 100);
			helper.npcTemplate = npc;
		}

		public static void AddManagers(GameObject root)
		{
			root.GetComponentInChildren<TORRILIO.SceneManager>().templatePrefabs.Add(NewVillageTemplate());

			// The house: built in 30 seconds, then upgraded to level 2 in 60 and to 3 in 120.
			House house = Templates.Template<House>("House", HouseId);
			house._templateName = "House";
			Add<NPCSlot>(house.gameObject);
			Set(house, "_maxUpgradeLevel", 3);
			Set(house, "_upgradeTimes", new System.Collections.Generic.List<float> { 30f, 60f, 120f });
			root.GetComponentInChildren<NorneFen.GDK.StructureManager>().templatePrefabs.Add(house);

			root.GetComponentInChildren<DialogManager>().dialogPrefabs.Add(NewSelectNPC());
		}

		/// <summary>The town's portal to the village: the village's scene, entered by the scene group's portal.</summary>
		public static void AddTownButtons(GameObject layout)
		{
			UIScene village = Child(layout, "Village").AddComponent<UIScene>();
			Set(village, "_scene", TORRILIO.SceneManager.instance.GetTemplate(new System.Guid(VillageId)));
			Button(village.gameObject, "BtnVillage", village, "PortalToSceneGroup");
		}

		/// <summary>The game's village scene: a town of its own, whose level is the Unity scene.</summary>
		static TORRILIO.Scene NewVillageTemplate()
		{
			TORRILIO.Scene village = Templates.Template<TORRILIO.Scene>("Village", VillageId);
			village._templateName = "Village";
			village.sceneLevel = Name;
			village.sceneGroup = SceneGroup.Village;
			village.sceneOptions.isTown = true;
			return village;
		}

		/// <summary>Makes the Unity scene's objects, as loading the scene file would.</summary>
		public static void Load()
		{
			Ground(40f, 15f);

			VillageLogic logic = New<VillageLogic>("VillageLogic", l =>
			{
				l.defaultCharacter = Templates.HeroId;
				l.sceneToLoad = TORRILIO.SceneManager.instance.GetTemplate(new System.Guid(VillageId)) as TORRILIO.Scene;
			});
			New<Canvas>("VillageLayout", canvas =>
			{
				GameObject layout = canvas.gameObject;
				layout.AddComponent<RectTransform>();
				Bind(Text(layout, "House"), logic, "house.displayName");
				Call(layout, "BtnBuild", logic, "house", "Build");
				Call(layout, "BtnUpgradeHouse", logic, "house", "Upgrade");
				Call(layout, "BtnCancelHouse", logic, "house", "Cancel");
				Call(layout, "BtnFinishHouse", logic, "house", "FinishNow");

				// The house's NPC slot: its NPC's state and level, and what it does.
				Bind(Text(layout, "NPC"), logic, "npcSlot.npc.templateName");
				Bind(Text(layout, "NPCLevel"), logic, "npcSlot.npc.upgradeLevel").GetComponent<DataDisplayer>().prefixes.Add("Lv.");
				Bind(Text(layout, "NPCUpgrading"), logic, "npcSlot.npc.isUpgrading").GetComponent<DataDisplayer>().prefixes.Add("Upgrading ");
				Call(layout, "BtnSelectNPC", logic, "npcSlot", "SelectNPC");
				Call(layout, "BtnUpgradeNPC", logic, "npcSlot.npc", "Upgrade");
				Call(layout, "BtnCancelNPC", logic, "npcSlot.npc", "Cancel");
				Call(layout, "BtnFinishNPC", logic, "npcSlot.npc", "FinishNow");
				Call(layout, "BtnCraftNPC", logic, "npcSlot.npc", "CraftItem");

				Button(layout, "BtnTown", D.selfController, "ReturnToTown");
			});
		}

		/// <summary>The NPC selection: a row for each NPC the inventory's items bring, and the select button.</summary>
		static NorneFen.GDK.UIDlgSelectCharacter NewSelectNPC()
		{
			NorneFen.GDK.UIDlgSelectCharacter dialog = Dialogs.NewCommon<NorneFen.GDK.UIDlgSelectCharacter>(SelectNPCDialog);
			dialog.uiTemplate = Child(dialog.gameObject, "NPC").AddComponent<TORRILIO.UICharacter>();
			Bind(Text(Button(dialog.uiTemplate.gameObject, "BtnNPC", dialog.uiTemplate, "OnClickTemplate").gameObject, "Name"), dialog.uiTemplate, "character.templateName");
			Button(dialog.gameObject, "BtnSelect", dialog, "OnClickSelect");
			return dialog;
		}
	}
}
