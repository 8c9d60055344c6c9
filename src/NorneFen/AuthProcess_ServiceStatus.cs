/*
 * Authentication step that requests a service-status URL with the current language appended and
 * blocks while the service is not in service. The response JSON is parsed into ServiceStatusInfo.
 * A non-InService status shows a dialog with the message and a countdown until RemainSeconds runs
 * out, and then the status is requested again. Network errors, empty bodies and unparsable JSON
 * are retried, and once the attempt count reaches retryCount the step gives up and counts as
 * passed. An empty URL passes at once. ClearAuthProcess resets the success flag so the step runs
 * again after a restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

using UI = NorneFen.UI;

namespace NorneFen
{
	public class AuthProcess_ServiceStatus : DataContainer, IAuthProcess, IDataContainer {

		#region public - data

		/// <summary>
		/// Defaults to false, so the manager skips this step unless it is turned on in the
		/// inspector.
		/// </summary>
		[SerializeField] private bool _isEnabled;
		public string testJson;

		[SerializeField] public bool _needReauth = true;

		public string serviceStatusURL = string.Empty;
		public int retryCount = 1;

		[TimeDisplayFormat] public string remainTimeFormat = string.Empty;

		[Localization] public string messageServiceStatus = "Message/ServiceStatus/Requesting";
		[Localization] public string messageServiceStatusOK = "Message/ServiceStatus/OK";
		[Localization] public string messageServiceStatusPass = "Message/ServiceStatus/Pass";
		[Localization] public string messageServiceStatusMessage = "Message/ServiceStatus/Message";
		[Localization] public string buttonQuit = "Button/Quit";

		#endregion

		#region interface IAuthProcess - public property

		public bool isEnabled { get { return _isEnabled; } }
		public string authProcessName { get { return "ServiceStatus"; } }
		public bool needReauth { get { return _needReauth; } }
		public bool authSuccess { get; private set; }

		#endregion

		#region interface IAuthProcess - public method

		public virtual IEnumerator ProcessAuthProcess()
		{
			if ( AppManager.debugMode ) {
				LogMon.Log( "<color=#0000ff>AuthProcess_ServiceStatus.ProcessAuthProcess() : </color>" );
			}

			if ( string.IsNullOrEmpty( serviceStatusURL ) ) {

				authSuccess = true;
				yield break;
			}

			var tryCount = 0;

			while( true ) {

				// start service status
				if ( !string.IsNullOrEmpty( messageServiceStatus ) && DataProxy.instance ) {
					DataProxy.instance.AddLoadingLog( messageServiceStatus );
				}

				// The string form of the current language is appended directly to
				// serviceStatusURL, so the URL has to end where a language suffix belongs.
				var url = serviceStatusURL + LocalizationManager.instance.currentLanguage.ToString();
				var json = string.Empty;
				++tryCount;

				using( var www = new WWW( url ) ) {
					yield return www;

					if ( !string.IsNullOrEmpty( www.error ) ) {
	                    LogMon.Log( "AuthProcess_ServiceStatus.ProcessAuthProcess() : www.error (" + www.error + "), url (" + url + ") !!!!!!" );

						// With retryCount 3, failures on attempts 1 and 2 retry and the third
						// failure passes; a retryCount of 0 or less retries without limit.
						// tryCount also counts attempts that returned a non-InService status.
						if ( (retryCount > 0) && (tryCount >= retryCount) ) {
							if ( !string.IsNullOrEmpty( messageServiceStatusPass ) && DataProxy.instance ) {
								DataProxy.instance.AddLoadingLog( LocalizationManager.instance.Get( messageServiceStatusPass ) + " (" + www.error + " / " + url + ")", false, true );
							}

							authSuccess = true;
							yield break;
						}

						// continue sends a new request at once, with no delay between attempts.
						continue;
					}

					json = www.text;
				}

				// check json
				if ( string.IsNullOrEmpty( json ) ) {
                    LogMon.LogError("AuthProcess_ServiceStatus.ProcessAuthProcess() error : empty json url (" + url + ") !!!!!!" );
					if ( (retryCount > 0) && (tryCount >= retryCount) ) { authSuccess = true; yield break; }
					continue;
				}

				ServiceStatusInfo statusInfo = null;

				// Parse exceptions are caught as SystemException, so a malformed body is retried
				// and the coroutine does not end.
				try {
					statusInfo = JsonDotNetHelper.FromJson<ServiceStatusInfo>( json );
				}
				catch( SystemException ex ) {
					LogMon.LogException( ex );

					LogMon.LogError( "AuthProcess_ServiceStatus.ProcessAuthProcess() error : invalid json (" + json + "), url (" + url + ") !!!!!!" );
					if ( (retryCount > 0) && (tryCount >= retryCount) ) { authSuccess = true; yield break; }
					continue;
				}

				if ( statusInfo == null ) {
					LogMon.LogError( "AuthProcess_ServiceStatus.ProcessAuthProcess() error : invalid json (" + json + "), url (" + url + ") !!!!!!" );
					if ( (retryCount > 0) && (tryCount >= retryCount) ) { authSuccess = true; yield break; }
					continue;
				}

				if ( statusInfo.Status != ServiceStatus.InService ) {
					LogMon.Log( "AuthProcess_ServiceStatus.ProcessAuthProcess() : serviceStatus (" + statusInfo.Message + "), url(" + url + ") !!!!!!" );

					UI.DlgCommon dialog = null;

					// Without a DataProxy no dialog or popup is shown, but the countdown wait
					// below still runs.
					if ( DataProxy.instance ) {
						DataProxy.instance.AddLoadingLog( LocalizationManager.instance.Get( messageServiceStatusMessage ) + "(" + LocalizationManager.instance.Get( statusInfo.Message ) + ")");

						dialog = UI.DialogManager.instance.OpenCommonDialog();
						if ( dialog ) {
							dialog.title = string.Empty;
							// A remaining time of exactly zero shows no countdown line. Any other
							// value is rounded up to whole seconds, so 12.3 becomes a 13-second
							// TimeSpan.
							if ( statusInfo.RemainSeconds == 0f ) {
								dialog.text = LocalizationManager.instance.Get( messageServiceStatusMessage ) + "\n" + LocalizationManager.instance.Get( statusInfo.Message );	
							} else {
								dialog.text = LocalizationManager.instance.Get( messageServiceStatusMessage ) + "\n" + LocalizationManager.instance.Get( statusInfo.Message ) + "\n" + TimerManager.instance.ToString( new TimeSpan(0,0, Mathf.CeilToInt( statusInfo.RemainSeconds )), remainTimeFormat );
							}
							dialog.AddLabelButton( buttonQuit, false, OnQuitApp );
						}
						else {
							// The popup receives the message as it came in the JSON, without
							// localization.
							UI.UIManager.instance.AddPopupMessage( statusInfo.Message, 0f );
						}
					}

					// Counts RemainSeconds down in unscaled time, so a timeScale of 0 does not
					// stop it. Once the value drops below zero the dialog closes and the status is
					// requested again; with RemainSeconds 0 that happens after one frame.
					while( true ) {
						yield return null;

						statusInfo.RemainSeconds = statusInfo.RemainSeconds - Time.unscaledDeltaTime;
						if ( statusInfo.RemainSeconds < 0f ) {

							if ( dialog ) {
								dialog.CloseDialog();
								dialog = null;
							}
							break;
						}

						if ( dialog ) {
							dialog.text = LocalizationManager.instance.Get( messageServiceStatusMessage ) + "\n" + LocalizationManager.instance.Get( statusInfo.Message ) + "\n" + TimerManager.instance.ToString( new TimeSpan(0,0, Mathf.CeilToInt( statusInfo.RemainSeconds )), remainTimeFormat );
						}
					}

					continue;
				}

				// Only reached for InService, and it ends the request loop.
				break;
			}


			// end service status
			if ( !string.IsNullOrEmpty( messageServiceStatusOK ) && DataProxy.instance ) {
				DataProxy.instance.AddLoadingLog( messageServiceStatusOK, false );
			}

			authSuccess = true;
		}

		protected virtual void OnQuitApp( UI.DialogBase dlg, object arg )
		{
			Application.Quit();
		}

		/// <summary>
		/// Nothing to cancel here; the manager's skip flag alone stops forwarding this step's
		/// yields.
		/// </summary>
		public virtual void SkipAuthProcess()
		{
		}

		public virtual void ClearAuthProcess()
		{
			authSuccess = false;
		}

		#endregion

		#region public - structure

		/// <summary>
		/// Any Status other than InService is handled as a wait-and-retry case.
		/// </summary>
		public enum ServiceStatus
		{
			InService,
			InMaintenence,
		}

		/// <summary>
		/// Shape of the status JSON, read with Json.NET; RemainSeconds is also counted down in
		/// place during the wait.
		/// </summary>
		[JsonObject] public class ServiceStatusInfo
		{
			public ServiceStatus Status;
			public float RemainSeconds;
			public string Message;

		}

		#endregion

	}
}
