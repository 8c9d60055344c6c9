// The message log: the consoles and the logger that feeds them; the message log of the main
// layout, shown by the console option.
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Admin
	{
		static readonly string[] sConsoles = { "Default", "Item", "Combat", "PK", "System", "Log" };

		public static void AddManagers(GameObject root)
		{
			TORRILIO.ConsoleManager consoles = root.GetComponentInChildren<TORRILIO.ConsoleManager>(true);
			foreach (string name in sConsoles)
				consoles.simpleConsoles.Add(new ConsoleSimple(name));
			Logger_Console logger = Add<Logger_Console>(root);
			logger.consoleTypes.Add(new Logger_Console.ConsoleType { consoleName = "Log", logLevel = NorneFen.LogType.Warning });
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
