// The bug report and the crash log: the error manager with its report dialog and texts, the
// logger that sends exceptions to the server as system logs, and the anti-abuse checks.
using NorneFen;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Reports
	{
		public const string Dialog = "BugReport";

		public static void AddManagers(UnityEngine.GameObject root)
		{
			ErrorManager errors = Add<ErrorManager>(root);
			errors.reportDialog = Dialog;
			errors.reportTitle = "Dialog/BugReport/Title";
			errors.reportMessage = "Dialog/BugReport/Content";
			errors.reportSendButton = "Button/Send";
			errors.reportCancelButton = "Button/Cancel";
			errors.reportErrorMessage = "Dialog/BugReport/Error";
			Add<Logger_Network>(root);
			Add<TORRILIO.AbusingManager>(root);
		}

		/// <summary>The report: its text, the sender's email, and the label buttons the error manager adds.</summary>
		public static DlgBugReport NewBugReportDialog()
		{
			DlgBugReport dialog = Dialogs.NewCommon<DlgBugReport>(Dialog);
			dialog.inputField = Child(dialog.gameObject, "InputField").AddComponent<InputField>();
			dialog.emailField = Child(dialog.gameObject, "Email").AddComponent<InputField>();
			return dialog;
		}
	}
}
