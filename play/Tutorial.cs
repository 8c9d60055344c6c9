// The tutorial: its steps' names under the tutorial manager, the tutorial dialog (the speaker, the
// description typed out, the next and skip buttons) and the script of the town's step, whose
// lines are the localization keys the step plays (Tutorial/Chastel/Intro/01, 02...). The lessons
// that open the inventory and the shop, and the steps played in the hunting scenes, wait for
// those dialogs and scenes.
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
			{ "Tutorial/Chastel/Intro/01", "Welcome to Chastel, adventurer. I am Tyler." },
			{ "Tutorial/Chastel/Intro/02", "Before you go hunting, let us get you ready." },
			{ "Tutorial/Chastel/Inventory/01", "Your bag holds what you carry: keep your weapon in hand." },
			{ "Tutorial/Chastel/Potion/01", "Potions heal you. The general store sells them." },
			{ "Tutorial/Chastel/Helmet/01", "A helmet protects your head. The armourer sells one." },
			{ "Tutorial/Chastel/SinkRuins/01", "The Sink Ruins lie below the town: the portal takes you there." },
		};

		public static void Add(GameObject root)
		{
			Social.Texts(root, sEnglish);

			TutorialManager tutorial = root.GetComponentInChildren<TutorialManager>();
			tutorial.stepChastel.tutorialName = "Chastel";
			tutorial.stepHunting.tutorialName = "Hunting";
			tutorial.stepReturn.tutorialName = "Return";
			tutorial.stepBoss.tutorialName = "Boss";
			tutorial.stepPKZone.tutorialName = "PKZone";

			root.GetComponentInChildren<DialogManager>().dialogPrefabs.Add(NewDialog(tutorial));

			// The user's data (the tutorial's progress) is kept in the player prefs and sent to
			// the server.
			NorneFen.DataStorageManager storage = root.GetComponentInChildren<NorneFen.DataStorageManager>();
			Add<NorneFen.DataStoragePlayerPrefs>(storage.gameObject);
			Add<NorneFen.DataStorageNetwork>(storage.gameObject);
			storage.SetupStorages();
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
