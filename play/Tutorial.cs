// The tutorial: its steps' names and values under the tutorial manager, the tutorial dialog (the
// speaker, the description typed out, the next and skip buttons) and the script of each step,
// whose lines are the localization keys the steps play (Tutorial/Chastel/Intro/01, 02...) with
// their sub-keys (the tagged input to tap, the custom input, wait and processes). The inputs are
// the objects of the game's own UI that carry the script's tags: the town's bag, shops and portal
// to the Sink Ruins, the buttons of the bag, the item's detail and the shop, and the hunting
// layout's auto-play and bag. The Sink Ruins' first floor is played on the Unity scene "Hunting",
// whose scene resources hold the tutorial's zones; the auto-slot guide shows the hunting layout's
// bar editor.
using NorneFen;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Tutorial
	{
		public const string DialogType = "Tutorial";

		static readonly string[,] sEnglish =
		{
			{ "Button/Next", "Next" },
			{ "Button/Skip", "Skip" },
			{ "Scene/SinkRuins", "Sink Ruins" },
			{ "Tutorial/Chastel/Intro/01", "Welcome to Chastel, adventurer. I am Tyler." },
			{ "Tutorial/Chastel/Intro/02", "Before you go hunting, let us get you ready." },
			{ "Tutorial/Chastel/Inventory/01", "Your bag holds what you carry: open it." },
			{ "Tutorial/Chastel/Inventory/01/InputTag/1", "Tutorial_Inventory,true,Inventory" },
			{ "Tutorial/Chastel/Inventory/02", "Keep your weapon in hand." },
			{ "Tutorial/Chastel/Inventory/02/ProcessCustom", "CheckWeapon" },
			{ "Tutorial/Chastel/Inventory/Knife/01", "Here is your sword: look at it." },
			{ "Tutorial/Chastel/Inventory/Knife/01/CustomInput", "Inventory_Item" },
			{ "Tutorial/Chastel/Inventory/Knife/01/ProcessCustom", "OpenItemDetail" },
			{ "Tutorial/Chastel/Inventory/Knife/02", "Equip it." },
			{ "Tutorial/Chastel/Inventory/Knife/02/InputTag/1", "Tutorial_Equip" },
			{ "Tutorial/Chastel/Inventory/Knife/02/ProcessCustom", "EquipItem" },
			{ "Tutorial/Chastel/Potion/01", "Potions heal you. The general store sells them." },
			{ "Tutorial/Chastel/Potion/01/InputTag/1", "Tutorial_Potion" },
			{ "Tutorial/Chastel/Potion/02", "Here is a potion." },
			{ "Tutorial/Chastel/Potion/02/ProcessCustom", "OpenShopEtc,OpenBuyItem" },
			{ "Tutorial/Chastel/Potion/03", "Buy it." },
			{ "Tutorial/Chastel/Potion/03/InputTag/1", "Tutorial_Buy_Buy" },
			{ "Tutorial/Chastel/Potion/04", "Close the shop." },
			{ "Tutorial/Chastel/Potion/04/InputTag/1", "Tutorial_Shop_Close" },
			{ "Tutorial/Chastel/Helmet/01", "A helmet protects your head. The armourer sells one." },
			{ "Tutorial/Chastel/Helmet/01/InputTag/1", "Tutorial_Equipments" },
			{ "Tutorial/Chastel/Helmet/02", "Here is a helmet." },
			{ "Tutorial/Chastel/Helmet/02/ProcessCustom", "OpenShopEquipment,OpenBuyItem" },
			{ "Tutorial/Chastel/Helmet/03", "Buy it." },
			{ "Tutorial/Chastel/Helmet/03/InputTag/1", "Tutorial_Buy_Buy" },
			{ "Tutorial/Chastel/Helmet/04", "Close the shop: you will wear it." },
			{ "Tutorial/Chastel/Helmet/04/InputTag/1", "Tutorial_Shop_Close" },
			{ "Tutorial/Chastel/SinkRuins/01", "The Sink Ruins lie below the town: the portal takes you there." },
			{ "Tutorial/Chastel/SinkRuins/01/InputTag/1", "Tutorial_SinkRuins" },
			{ "Tutorial/Hunting/Intro/01", "I am Jacob. Monsters live in these ruins." },
			{ "Tutorial/Hunting/Intro/02", "Walk to the mark." },
			{ "Tutorial/Hunting/Intro/02/CustomWait", "MoveToTarget" },
			{ "Tutorial/Hunting/Intro/03", "A slime! Let your sword do the work: play auto." },
			{ "Tutorial/Hunting/Intro/03/InputTag/1", "Tutorial_AutoPlay" },
			{ "Tutorial/Hunting/Intro/04", "When you are hurt, drink a potion from your bag." },
			{ "Tutorial/Hunting/Intro/04/InputTag/1", "Tutorial_Inventory,true,Inventory" },
			{ "Tutorial/Hunting/Potion/01", "Well done: a potion heals you at once." },
			{ "Tutorial/Hunting/Item/01", "You picked up gear nobody knows yet. The town identifies it." },
			{ "Tutorial/Return/01", "Welcome back. Let us see what you found." },
			{ "Tutorial/Return/01/InputTag/1", "Tutorial_Inventory,true,HuntingBag" },
			{ "Tutorial/Return/02", "This gear is unknown: look at it." },
			{ "Tutorial/Return/02/CustomInput", "UnknownItem" },
			{ "Tutorial/Return/02/ProcessCustom", "OpenItemDetail" },
			{ "Tutorial/Return/03", "Identify it for a little gold." },
			{ "Tutorial/Return/03/InputTag/1", "Tutorial_Inv_Identify" },
			{ "Tutorial/Return/04", "Now close your bag. Good hunting!" },
			{ "Tutorial/Return/04/InputTag/1", "Tutorial_Inv_Close" },
			{ "Tutorial/AutoSlot/CloseBarEditor", "The bar holds what auto-play uses. Stop its guide?" },
			{ "UI/BarEditor", "Bar editor" },
		};

		public static void Add(GameObject root)
		{
			Localization.AddTexts(root, sEnglish);

			TutorialManager tutorial = root.GetComponentInChildren<TutorialManager>();
			tutorial.stepChastel.tutorialName = "Chastel";
			tutorial.stepHunting.tutorialName = "Hunting";
			tutorial.stepReturn.tutorialName = "Return";
			tutorial.stepBoss.tutorialName = "Boss";
			tutorial.stepPKZone.tutorialName = "PKZone";
			TORRILIO.CharacterManager characters = root.GetComponentInChildren<TORRILIO.CharacterManager>();
			tutorial.stepHunting.firstHuntingMonster = (TORRILIO.Character)Template(characters, Fighters.SlimeId);
			tutorial.stepHunting.firstDropItem = Items.Referer(ItemCatalogue.ArmorId);

			DialogManager dialogs = root.GetComponentInChildren<DialogManager>();
			dialogs.dialogPrefabs.Add(NewDialog(tutorial));
			dialogs.keptDialogTypes.Add(DialogType);
			// The buttons of the dialogs that the lessons highlight.
			Input(Dialog(dialogs, ItemDialogs.Inventory), "BtnClose", "Tutorial_Inv_Close");
			Input(Dialog(dialogs, ItemDialogs.ItemDetail), "BtnEquip", "Tutorial_Equip");
			Input(Dialog(dialogs, ItemDialogs.ItemDetail), "BtnIdentify", "Tutorial_Inv_Identify");
			Input(Dialog(dialogs, Shop.BuyItemDialog), "BtnBuy", "Tutorial_Buy_Buy");
			Input(Dialog(dialogs, Shop.ShopDialog), "BtnClose", "Tutorial_Shop_Close");

			// The town's shops of the lessons: the general store sells the items of the default
			// shop (the potion among them), the armourer the helmet; the editor's validation
			// points each price at its item, as the shops list them.
			TORRILIO.ItemManager items = root.GetComponentInChildren<TORRILIO.ItemManager>();
			((TORRILIO.Item)Template(items, Items.HelmetId)).shopType = ItemShop.Equipment;
			items.CheckValidation();

			NewSinkRuins((TORRILIO.Scene)Template(root.GetComponentInChildren<TORRILIO.SceneManager>(), DungeonOffice.SinkRuinsId), characters);

			// The user's data (the tutorial's progress) is kept in the player prefs and sent to
			// the server.
			NorneFen.DataStorageManager storage = root.GetComponentInChildren<NorneFen.DataStorageManager>();
			Add<NorneFen.DataStoragePlayerPrefs>(storage.gameObject);
			Add<NorneFen.DataStorageNetwork>(storage.gameObject);
			storage.SetupStorages();
		}

		/// <summary>
		/// The town's buildings and portal that the lessons open, and the bag's button they tap:
		/// the general store and the armourer open the shop of their kind, the Sink Ruins' entry
		/// portals into its floor.
		/// </summary>
		public static void AddTownButtons(GameObject layout)
		{
			Input(layout, "BtnInventory", "Tutorial_Inventory");
			Structure(layout, "GeneralStore", StructureType.Shop_Etc, "Tutorial_Potion");
			Structure(layout, "Armourer", StructureType.Shop_Equipment, "Tutorial_Equipments");
			UIScene sinkRuins = Child(layout, "SceneSinkRuins").AddComponent<UIScene>();
			Set(sinkRuins, "_scene", TORRILIO.SceneManager.instance.GetTemplate(new System.Guid(DungeonOffice.SinkRuinsId)));
			Input(Button(sinkRuins.gameObject, "BtnSinkRuins", sinkRuins, "PortalToSceneGroup").gameObject, "Tutorial_SinkRuins");
		}

		/// <summary>
		/// The hunting layout's parts of the tutorial: the bag, the auto-play the lesson taps, and
		/// the bar editor that the auto-slot guide shows, whose close asks first.
		/// </summary>
		public static void AddHuntingButtons(GameObject layout)
		{
			Input(layout, "BtnAuto", "Tutorial_AutoPlay");
			Input(layout, "BtnInventory", "Tutorial_Inventory");
			GameObject barEditor = Child(layout, "BarEditor");
			DataToggler shown = barEditor.AddComponent<DataToggler>();
			shown.dataContainer = TORRILIO.DataProxy.instance;
			shown.dataName = "showBarEditor";
			shown.targetValue = "True";
			Social.Localized(Text(barEditor, "Title"), "UI/BarEditor");
			Button(barEditor, "BtnCloseBarEditor", TORRILIO.DataProxy.instance, "HideBarEditor");
		}

		/// <summary>
		/// The tutorial's places of the hunting level: the zone kept clear for the first fight,
		/// the first monster's place in it, and the mark the player walks to.
		/// </summary>
		public static void SetupSceneRes(TORRILIO.SceneRes res)
		{
			res.tutorialZone = new Bounds(Vector3.zero, new Vector3(12f, 10f, 12f));
			res.tutorialSpawnPosition = new Vector3(3f, 0f, 3f);
			res.tutorialTargetZone = new Bounds(Vector3.zero, new Vector3(3f, 10f, 3f));
			res.tutorialTargetMark = Child(res.gameObject, "TargetMark");
			res.tutorialTargetMark.transform.position = res.tutorialTargetZone.center;
			res.tutorialTargetMark.SetActive(false);
		}

		/// <summary>
		/// The Sink Ruins' first floor, which the office prices: its level is the hunting one, its
		/// monsters slimes, and the players arrive at its start, a corner away from the mark.
		/// </summary>
		static void NewSinkRuins(TORRILIO.Scene scene, TORRILIO.CharacterManager characters)
		{
			scene.sceneLevel = Hunting.Name;
			SceneSpawnManager spawner = Add<SceneSpawnManager>(scene.gameObject);
			spawner.maxMonsters = 3;
			spawner.otherPlayerCounts = Vector2.zero;
			spawner.spawnDataList.Add(new NorneFen.GDK.CharacterSpawnData { character = Template(characters, Fighters.SlimeId), spawnRate = 1f });
			scene.spawnManager = spawner;
			NorneFen.GDK.SOTeleportTarget start = Child(scene.gameObject, "Start").AddComponent<NorneFen.GDK.SOTeleportTarget>();
			start._objectName = "Start";
			start.sceneToAdd = scene;
			start.targetBounds = new Bounds(new Vector3(-8f, 0f, -8f), new Vector3(2f, 0f, 2f));
			scene.defaultTeleportTarget = start;
		}

		/// <summary>A building of the town whose tap opens the shop of its kind.</summary>
		static void Structure(GameObject layout, string name, StructureType type, string tag)
		{
			TORRILIO.UIStructure structure = Child(layout, name).AddComponent<TORRILIO.UIStructure>();
			structure.structureType = type;
			structure.dialogType = Shop.ShopDialog;
			structure.gameObject.AddComponent<Button>().onClick.AddPersistentListener(structure, "OnClickStructure");
			Input(structure.gameObject, tag);
		}

		static GameObject Dialog(DialogManager dialogs, string type)
		{
			return dialogs.dialogPrefabs.Find(dialog => dialog.dialogType == type).gameObject;
		}

		static void Input(GameObject parent, string name, string tag)
		{
			Input(parent.transform.Find(name).gameObject, tag);
		}

		/// <summary>
		/// An input that the tutorial's script names by its tag, drawn as the image the dialog's
		/// copy of it is tapped on.
		/// </summary>
		static void Input(GameObject input, string tag)
		{
			input.tag = tag;
			if (!input.GetComponent<Graphic>())
				input.AddComponent<Image>();
		}

		/// <summary>
		/// The tutorial dialog: a dimmed background, the panel with the speaker, the description and
		/// the next button, the layers of the highlighted inputs, and the skip button.
		/// </summary>
		static UIDlgTutorial NewDialog(TutorialManager tutorial)
		{
			UIDlgTutorial dialog = Layer<UIDlgTutorial>(null, "DlgTutorial");
			dialog.dialogType = DialogType;
			dialog.closeOnEscape = false;
			dialog.canvas = dialog.GetComponent<Canvas>();
			dialog.imageBackground = Child(dialog.gameObject, "Background").AddComponent<Image>();
			dialog.canvasNoInput = Child(dialog.gameObject, "NoInput").transform;
			dialog.inputObjectParent = Child(dialog.gameObject, "Inputs").transform;
			dialog.dialog = Child(dialog.gameObject, "Dialog");
			Bind(Text(dialog.dialog, "Speaker"), dialog, "speaker");
			dialog.textDescription = Text(dialog.dialog, "Description");
			dialog.buttonNext = Button(dialog.dialog, "BtnNext", dialog, "OnClickInput");
			dialog.textButton = Social.Localized(Text(dialog.buttonNext.gameObject, "Label"), "Button/Next");
			Social.Localized(Text(Button(dialog.gameObject, "BtnSkip", tutorial, "OnClickSkip").gameObject, "Label"), "Button/Skip");
			return dialog;
		}
	}
}
