/*
 * Sends Unity's stored crash reports to the server as emergency system logs, on connect and on
 * login when those flags are set, and keeps a local copy listed in the admin panel. It also opens
 * a bug report dialog whose send button posts the user's email and text along with a character.
 * While that request is pending an observable flag is set; the dialog closes on success, and
 * otherwise a localized error popup is shown. Connect and login subscriptions are added in
 * OnPostAwake and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.UI;
using NorneFen.Util;

using StringAdapter = NorneFen.StringBuilderExtensions;

namespace NorneFen
{
	public class ErrorManager : ManagerBase<ErrorManager>
	{
        [EditorButton]
        public bool testException;
        /// <summary>
        /// Flips the flag, then dereferences a null GameObject, which throws a
        /// NullReferenceException.
        /// </summary>
        public void TestException()
        {
            testException = !testException;

            GameObject gameObj = null;
            gameObj.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Time and text of one sent crash report, listed by OnDrawAdmin.
        /// </summary>
        public struct CrashLog
		{
			public readonly System.DateTime time;
			public readonly string text;
			public CrashLog(System.DateTime time, string text)
			{
				this.time = time;
				this.text = text;
			}
			public override string ToString()
			{
				return StringAdapter.Concat(time.ToString()," - ", text);
			}
		}

		protected LogType mLogType;
		
		[DialogType]
		public string reportDialog;
		[Localization]
		public string reportTitle;
		[Localization]
		public string reportMessage;
		[Localization]
		public string reportSendButton;
		[Localization]
		public string reportCancelButton;
		[Localization]
		public string reportErrorMessage;
		
		public List<CrashLog> crashLogList = new List<CrashLog>();

		public bool reportOnConnect = true;
		public bool reportOnLogin = true;

		private bool mIsSendingReport = false;
		private DlgBugReport mReportDialog = null;

		public override void OnPostAwake()
		{
			base.OnPostAwake();

			NetworkManager.onConnected.Add(OnConnectedServer);
			ManagerBase<LoginManager>.instance.AddLoginDelegate(OnLoggedIn);
			
			// If the connection was already made before this subscription, calls the handler
			// directly so pending crashes are still reported.
			if (ManagerBase<NetworkManager>.instance.isConnected)
			{
				OnConnectedServer(string.Empty);
			}
		}
	
		protected virtual void OnDestroy()
		{
			NetworkManager.onConnected.Remove(OnConnectedServer);
            if (ManagerBase<LoginManager>.instance)
            {
                ManagerBase<LoginManager>.instance.RemoveLoginDelegate(OnLoggedIn);
            }
		}
		
		protected virtual void OnConnectedServer(string error)
		{
			if(reportOnConnect == true)
			{
				// Sends with Guid.Empty, since no user is known at connect time.
				ReportCrash(System.Guid.Empty);
			}
		}
		
		protected virtual void OnLoggedIn(LoginUser loginUser)
		{
			if(reportOnLogin == true)
			{
				ReportCrash(loginUser.userId);
			}
		}

		internal void ReportCrash(System.Guid userId)
		{
		    // Copies the system information, so the added Time entry does not alter the shared
		    // dictionary. Time starts as the current UTC time and is overwritten with each
		    // report's own time.
		    Dictionary<string, string> parameter = new Dictionary<string, string>(ManagerBase<AppManager>.instance.systemInformations);

			parameter.Add("Time", Clock.UtcNow.ToString());

			for(int i = 0; i < UnityEngine.CrashReport.reports.Length; ++i)
			{
				CrashReport report = UnityEngine.CrashReport.reports[i];
				parameter["Time"] = report.time.ToString();
				SystemLogRequest.Send(userId, NetworkSystemLogLevel.Emergency, "Crash", report.text, parameter);

				crashLogList.Add(new CrashLog(report.time, report.text));
			}

			// Clearing Unity's stored reports after sending stops the login report from resending
			// crashes already sent on connect.
			CrashReport.RemoveAll();
		}
		
        public override bool hasAdminContent { get { return true; } }
		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			UnityGUI.Label("====== Crash Log ======", string.Empty);
			for(int i = 0; i < crashLogList.Count; ++i)
			{
				UnityGUI.Label(crashLogList[i].ToString(), string.Empty);
			}

			mLogType = (LogType)(object)UnityGUI.EnumPopup("LogType", mLogType);
			if(UnityGUI.Button("ThrowLog"))
			{
				switch(mLogType)
				{
				case LogType.Log: LogMon.Log("Test Log"); break;
				case LogType.Warning: LogMon.LogWarning("Test Log"); break;
				case LogType.Assert: LogMon.LogAssert("Test Log"); break;
				case LogType.Error: LogMon.LogError("Test Log"); break;
				case LogType.Exception: LogMon.LogException(new System.SystemException("Test Exception")); break;
				}
			}
		}

        [DataObservable]
		public bool isSendingReport
		{
			get { return mIsSendingReport; }
			set { this.CheckUpdateData("isSendingReport", ref mIsSendingReport, value); }
		}

		public virtual void SendErrorReport(Character character)
		{
			// Does nothing when no dialog type is set; each button is added only when its label is
			// set.
			if(string.IsNullOrEmpty(reportDialog) == true) return;

			mReportDialog = ManagerBase<DialogManager>.instance.OpenDialog<DlgBugReport>(reportDialog);
			mReportDialog.title = reportTitle;
			mReportDialog.text = reportMessage;
			mReportDialog.userData = character;

			if(string.IsNullOrEmpty(reportCancelButton) == false)
			{
				mReportDialog.AddLabelButton(reportCancelButton, true);
			}

			if(string.IsNullOrEmpty(reportSendButton) == false)
			{
				mReportDialog.AddLabelButton(reportSendButton, false, OnSendReport);
			}
		}

		protected virtual void OnSendReport(NorneFen.UI.DialogBase dlg, object arg)
		{
			NorneFen.UI.DlgBugReport _dlg = dlg as NorneFen.UI.DlgBugReport;
			// The report body is the email on the first line, followed by the typed text.
			string reportText = string.Format("{0}\n{1}", _dlg.email, _dlg.inputText);

			isSendingReport = true;
			SystemReportRequest.Send(_dlg.userData as NorneFen.GDK.Character, reportText, OnResponseReport);
		}

		protected virtual void OnResponseReport(RequestPacket request, ResponsePacket response)
		{
			isSendingReport = false;

			// On success the dialog is closed and forgotten. On failure it stays open and, if an
			// error message is set, a popup shows the server's error string.
			if(response.errorCode == NetworkErrorCode.OK)
			{
				if(mReportDialog)
				{
					mReportDialog.CloseDialog();
				}

				mReportDialog = null;
				return;
			}

			if(string.IsNullOrEmpty(reportErrorMessage) == false)
			{
				UI.UIManager.instance.AddPopupMessage(LocalizationManager.instance.Format(reportErrorMessage, response.errorString));
			}
		}
	}
}
