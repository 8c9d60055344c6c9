// The system's managers, dialogs and views, as the manager root prefab and the town's main layout
// hold them: the settings (Settings.cs) and the message log (Admin.cs).
using NorneFen;
using NorneFen.UI;
using UnityEngine;

namespace Play
{
	public static class SystemViews
	{
		/// <summary>Adds the system's managers and dialogs to the manager root prefab, after the others.</summary>
		public static void Add(GameObject root)
		{
			TORRILIO.OptionManager options = root.GetComponentInChildren<TORRILIO.OptionManager>(true);
			TORRILIO.AppManager app = root.GetComponentInChildren<TORRILIO.AppManager>(true);
			DialogManager dialogs = root.GetComponentInChildren<DialogManager>(true);

			Settings.AddOptions(options);
			dialogs.dialogPrefabs.Add(Settings.NewDialog(options, app));
			Admin.AddManagers(root);
		}

		/// <summary>The main layout's system buttons and the message log.</summary>
		public static void AddToLayout(GameObject layout)
		{
			Content.Child(layout, "BtnSettings").AddComponent<BtnOpenDialog>().dialogType = Settings.Dialog;
			Admin.AddMessageLog(layout);
		}
	}
}
