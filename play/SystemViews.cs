// The system's managers, dialogs and views, as the manager root prefab and the town's main layout
// hold them: the settings (Settings.cs), the bug report, crash log and anti-abuse checks
// (Reports.cs), the admin and debug views with the consoles (Admin.cs) and the demo's scene
// template (Demo.cs), with the texts they show.
using NorneFen;
using NorneFen.UI;
using UnityEngine;

namespace Play
{
	public static class SystemViews
	{
		static readonly string[,] sEnglish =
		{
			{ "Button/Send", "Send" },
			{ "Dialog/BugReport/Title", "Bug report" },
			{ "Dialog/BugReport/Content", "Tell us what went wrong" },
			{ "Dialog/BugReport/Error", "The report could not be sent: {0}" },
			{ "Demo/Knight", "Knight" },
			{ "Demo/Knight/Desc", "A seasoned knight with a sharp sword" },
			{ "Demo/Rookie", "Rookie" },
			{ "Demo/Rookie/Desc", "A new adventurer with the starting gear" },
			{ "Demo/Hunter", "Hunter" },
			{ "Demo/Hunter/Desc", "A hunter who has mastered the Dark Temple's first floor" },
		};

		/// <summary>Adds the system's managers, dialogs and texts to the manager root prefab, after the others.</summary>
		public static void Add(GameObject root)
		{
			TORRILIO.OptionManager options = root.GetComponentInChildren<TORRILIO.OptionManager>(true);
			TORRILIO.AppManager app = root.GetComponentInChildren<TORRILIO.AppManager>(true);
			DialogManager dialogs = root.GetComponentInChildren<DialogManager>(true);

			Settings.AddOptions(options);
			dialogs.dialogPrefabs.Add(Settings.NewDialog(options, app));
			Reports.AddManagers(root);
			dialogs.dialogPrefabs.Add(Reports.NewBugReportDialog());
			Admin.AddManagers(root);
			dialogs.dialogPrefabs.Add(Admin.NewDialog());
			root.GetComponentInChildren<TORRILIO.SceneManager>(true).templatePrefabs.Add(Demo.NewSceneTemplate(root));

			Localization.AddTexts(root, sEnglish);
		}

		/// <summary>The main layout's system buttons and the message log.</summary>
		public static void AddToLayout(GameObject layout)
		{
			Content.Child(layout, "BtnSettings").AddComponent<BtnOpenDialog>().dialogType = Settings.Dialog;
			Admin.AddMessageLog(layout);
		}
	}
}
