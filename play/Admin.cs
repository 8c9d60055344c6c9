// The admin and debug views: the admin manager, the admin log, the profiler (its upload address
// points at this machine), the message log's consoles and the logger that feeds them; the admin
// dialog, whose opening draws the managers' admin views, with Pelnevel's console window and its
// commands; the message log of the main layout, shown by the console option.
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using Pelnevel.Console;
using Pelnevel.Logging.Samples;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Admin
	{
		public const string Dialog = "Admin";

		/// <summary>Where the profiler's data go: a server on this machine.</summary>
		public const string ProfilerUploadURL = "http://127.0.0.1:7879/file_upload";

		static readonly string[] sConsoles = { "Default", "Item", "Combat", "PK", "System", "Log" };

		public static void AddManagers(GameObject root)
		{
			Add<TORRILIO.AdminManager>(root);
			Add<Logger_Admin>(root);
			Add<ProfilerManager>(root).profilerUploadURL = ProfilerUploadURL;

			TORRILIO.ConsoleManager consoles = root.GetComponentInChildren<TORRILIO.ConsoleManager>(true);
			foreach (string name in sConsoles)
				consoles.simpleConsoles.Add(new ConsoleSimple(name));
			Logger_Console logger = Add<Logger_Console>(root);
			logger.consoleTypes.Add(new Logger_Console.ConsoleType { consoleName = "Log", logLevel = NorneFen.LogType.Warning });
		}

		/// <summary>The admin dialog: open, the manager root draws the admin views; Pelnevel's console window beside them.</summary>
		public static DlgAdmin NewDialog()
		{
			DlgAdmin dialog = Dialogs.NewCommon<DlgAdmin>(Dialog);
			dialog.textTitle.text = "Admin";
			GameObject console = Child(dialog.gameObject, "GConsole");
			console.AddComponent<GMonoConsoleWindow>();
			console.AddComponent<LogSampleCommand>().message = "TORRILIO";
			return dialog;
		}

		/// <summary>The message log: the console's items of the log and system consoles, while the console option is on.</summary>
		public static void AddMessageLog(GameObject layout)
		{
			GameObject log = Child(layout, "MessageLog");
			DataToggler toggler = log.AddComponent<DataToggler>();
			toggler.dataContainer = TORRILIO.OptionManager.instance;
			toggler.dataName = "showConsole";
			toggler.targetValue = "True";

			TORRILIO.UIConsole console = Child(log, "Console").AddComponent<TORRILIO.UIConsole>();
			console.defaultConsoleNames.Add("Log");
			console.defaultConsoleNames.Add("System");
			console.consoleItemTemplate = Child(console.gameObject, "Item").AddComponent<TORRILIO.UIConsoleItem>();
			console.consoleItemTemplate.text = console.consoleItemTemplate.gameObject.AddComponent<UnityEngine.UI.Text>();
		}
	}
}
