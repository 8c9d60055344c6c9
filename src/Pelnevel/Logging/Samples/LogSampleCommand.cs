/*
 * Sample that registers a static command class and this component's instance commands with the
 * console. On Start it runs a help query and a few commands and logs each non-empty result through
 * the shared logger.
 */
using Pelnevel.Console;
using UnityEngine;

namespace Pelnevel.Logging.Samples {
	public class StaticCommands {
		#region Static Commands

		[GCommand("Print a hello text")]
		public static string Hello() {
			return "Hi, this is result from Hello command";
		}

		[GCommand("Print a hello text with a name")]
		public static string Hello(string param) {
			return "Hi " + param + ", have a nice day";
		}

		#endregion
	}

	public class LogSampleCommand : MonoBehaviour {
		#region Commands

		/// <summary>
		/// An instance command that reports the public message field, so its output depends on what
		/// is set on this component.
		/// </summary>
		[GCommand("Show current message")]
		public string Show() {
			return "Message: " + message;
		}

		#endregion

		public string message;

		void Awake() {
			GConsoleCommands.AddCommandProvider(typeof(StaticCommands));
			GConsoleCommands.AddCommandProvider(this);
		}

		void ExecuteCommand(string cmd) {
			string result = GConsoleCommands.ExecuteCommand(cmd);
			if (result != string.Empty) {
				GLogger.share.Info(this, result);
			}
		}

		void Start() {
			ExecuteCommand("?");
			ExecuteCommand("Hello");
			ExecuteCommand("hello Mary");
			ExecuteCommand("show");
		}
	}
}
