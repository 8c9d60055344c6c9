// The hunting content: the game's hunting scene templates (the floors of the Dark Temple and the
// King's Castle behind a download; the spawns and entry requirements), the Unity scene "Hunting"
// that their level is (camera, ground, GameLogic and the hunting layout), and the town's scene
// list that portals into them.
using NorneFen.GDK;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Hunting
	{
		/// <summary>The Unity scene's name, as the build lists it.</summary>
		public const string Name = "Hunting";

		public const string Floor1Id = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1200";
		public const string Floor2Id = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1201";
		public const string TicketId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1220";
		public const string CastleId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1242";

		/// <summary>
		/// The hunting templates, added to the template managers of the root: the fighters, the
		/// entrance ticket and the floors.
		/// </summary>
		public static void AddTemplates(GameObject root)
		{
			Localization.AddTexts(root, sTexts);
			AutoPlay.Add(root);
			TORRILIO.ItemManager items = root.GetComponentInChildren<TORRILIO.ItemManager>();
			ItemTicket ticket = Items.Item<ItemTicket>(items, "EntranceTicket", TicketId, 10);
			ticket.ticketType = TicketType.Entrance;

			Fighters.AddTemplates(root);
			Skills.AddTemplates(root);

			root.GetComponentInChildren<DungeonOfficeManager>().availableSceneGroups.AddRange(new[] { SceneGroup.DarkTemple, SceneGroup.KingsCastle });
			TORRILIO.SceneManager scenes = root.GetComponentInChildren<TORRILIO.SceneManager>();
			TORRILIO.Scene floor1 = Floor(scenes, "DarkTemple 1F", Floor1Id, 1);
			floor1.sceneOptions.autoTeleportOnClear = true;
			floor1.alwaysAutoPlayable = true;
			floor1.portalRequirements.requiredItemRefs.Add(new PortalItemReferer { templateId = TicketId, itemCount = 1, consumeItem = true });
			TORRILIO.Scene floor2 = Floor(scenes, "DarkTemple 2F", Floor2Id, 2);
			floor2.portalRequirements.minLevel = 5;
			ItemDropManager drops = root.GetComponentInChildren<ItemDropManager>();
			floor1.monsterTicketDrop = Template(drops, Fighters.DropId);
			floor1.pkTicketDrop = Template(drops, Fighters.BossDropId);
			floor1.nextDifficultScene = floor2;
			floor2.prevDifficultScene = floor1;
			floor1.EditorSetupScene();
			floor2.EditorSetupScene();

			// The King's Castle's level comes from its bundle; its download is rewarded with gold.
			TORRILIO.Scene castle = Floor(scenes, "KingsCastle 1F", CastleId, 1);
			castle.sceneGroup = SceneGroup.KingsCastle;
			castle.difficultyLevel = 3;
			castle.sceneLevelBundle = Downloads.LevelBundle;
			castle.downloadReward = new Currency { currencyType = CurrencyType.Gold, currencyCount = 100 };
			castle.EditorSetupScene();
		}

		static readonly string[,] sTexts =
		{
			{ "Scene/DarkTemple", "Dark Temple" },
			{ "Scene/Floor/1", "1F" },
			{ "Scene/Floor/2", "2F" },
		};

		/// <summary>A floor of the Dark Temple: its level is the Unity scene "Hunting", its spawns the fighters.</summary>
		public static TORRILIO.Scene Floor(TORRILIO.SceneManager scenes, string name, string id, int floor)
		{
			TORRILIO.Scene scene = Templates.Template<TORRILIO.Scene>(name, id);
			scene._templateName = name;
			scene.sceneLevel = Name;
			scene.sceneGroup = SceneGroup.DarkTemple;
			scene.floorNumber = floor;
			scene.difficultyLevel = floor;
			scene.sceneOptions.isNormalDungeon = true;
			scene.spawnManager = Fighters.SpawnManager(scene.gameObject);
			scenes.templatePrefabs.Add(scene);
			return scene;
		}

		/// <summary>The town's scene list: a group's entry, which portals into the group's floors.</summary>
		public static void AddSceneList(GameObject layout)
		{
			GameObject list = Child(layout, "Scenes");
			UIScene darkTemple = Child(list, "DarkTemple").AddComponent<UIScene>();
			Set(darkTemple, "_scene", TORRILIO.SceneManager.instance.GetTemplate(new System.Guid(Floor1Id)));
			Button(darkTemple.gameObject, "BtnDarkTemple", darkTemple, "PortalToSceneGroup");
			Downloads.AddSceneList(list);
			HuntingDialogs.Open(layout, "BtnCombatHistory", HuntingDialogs.CombatHistory);
			HuntingDialogs.Open(layout, "BtnSkill", Skills.Dialog);
		}

		/// <summary>Makes the Unity scene's objects, as loading the scene file would.</summary>
		public static void Load()
		{
			TORRILIO.SceneRes res = Ground(30f, 20f);
			res.terrainLayer = ~0;
			res.pathFinder = Add<NorneFen.GDK.PathFinderNavMesh>(res.gameObject);
			res.pathFinder.accessPoint = res.accessPoint;
			Tutorial.SetupSceneRes(res);

			New<GameLogic>("GameLogic", logic => logic.defaultCharacter = Templates.HeroId);
			NewLayout();
		}

		/// <summary>The hunting layout: the character's name, the buttons of the fights and the timed spawns.</summary>
		static void NewLayout()
		{
			New<UIMainLayout>("MainLayout", layout =>
			{
				layout.gameObject.AddComponent<RectTransform>();
				layout.gameObject.AddComponent<Canvas>();
				Bind(Text(layout.gameObject, "CharacterName"), TORRILIO.DataProxy.instance, "selfCharacter.characterName");
				Bind(Text(layout.gameObject, "HP"), TORRILIO.DataProxy.instance, "selfCharacter.pointContainer.HP");
				Call(layout.gameObject, "BtnAuto", TORRILIO.DataProxy.instance, "selfController", "ToggleAutoPlay");
				Call(layout.gameObject, "BtnAttack", TORRILIO.DataProxy.instance, "selfController", "AttackClickedActor");
				Call(layout.gameObject, "BtnTown", TORRILIO.DataProxy.instance, "selfController", "ReturnToTown");
				HuntingDialogs.Open(layout.gameObject, "BtnCombatHistory", HuntingDialogs.CombatHistory);
				HuntingDialogs.Open(layout.gameObject, "BtnInventory", ItemDialogs.Inventory);
				Skills.AddToLayout(layout.gameObject);
				TimedSpawns(layout.gameObject);
				Tutorial.AddHuntingButtons(layout.gameObject);
				PK.AddPlayerList(layout.gameObject);
			});
		}

		/// <summary>The scene's timed spawns (the boss): each spawned, or the time to its next spawn.</summary>
		static void TimedSpawns(GameObject layout)
		{
			UITimedSpawnList list = Child(layout, "TimedSpawns").AddComponent<UITimedSpawnList>();
			list.spawnTemplate = Layer<UITimedSpawnMonster>(list.gameObject, "TimedSpawn");
			Bind(Text(list.spawnTemplate.gameObject, "Spawned"), list.spawnTemplate, "isSpawned").GetComponent<DataDisplayer>().prefixes.Add("Spawned: ");
			Bind(Text(list.spawnTemplate.gameObject, "Next"), list.spawnTemplate, "spawnInfo").GetComponent<DataDisplayer>().prefixes.Add("Next in ");
		}
	}
}
