/*
 * Authentication step that connects to the server, waits briefly for notification setup, then
 * sends a system-info request and polls until its callback runs. An OK response marks success. An
 * error response logs the failure, and the whole sequence repeats from the connection check. If
 * the server reports that an update is needed, a dialog offers a quit button and, when a platform
 * update URL resolves, an update link, and the step does not continue past that point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Network=NorneFen.Network;

using UI = NorneFen.UI;

namespace NorneFen
{
	public class AuthProcess_SystemCheck : DataContainer, IAuthProcess, IDataContainer {

		#region public - data

		public float publicIpTimeout = 1f;
		public float notificationIdTimeout = 1f;

		[PlatformData] public string updateUrl;

		[Localization] public string messageSystemChecking;
		[Localization] public string messageSystemCheckOK;
		[Localization] public string messageSystemCheckFailed;
		[Localization] public string messageSystemCheckNeedUpdate;
		[Localization] public string buttonQuit;
		[Localization] public string buttonUpdate;

		/// <summary>
		/// Enabled by default, whereas the service-status step defaults to disabled.
		/// </summary>
		[SerializeField] private bool _isEnabled = true;

		[SerializeField] public bool _needReauth = true;

		#endregion

		#region interface IAuthProcess - public property

		public bool isEnabled { get { return _isEnabled; } }
		public string authProcessName { get { return "SystemCheck"; } }
		public bool needReauth { get { return _needReauth; } }
		public bool authSuccess { get; private set; }

		#endregion

		#region interface IAuthProcess - public method

		public virtual IEnumerator ProcessAuthProcess()
		{
			if ( AppManager.debugMode ) {
				LogMon.Log( "<color=#0000ff>AuthProcess_SystemCheck.ProcessAuthProcess() : </color>" );
			}

			while( true ) {
				#region connect network

				// A connection is started only when none is in progress, so polling every frame
				// does not issue repeated connect calls.
				while( !Network.NetworkManager.instance.isConnected ) {

					if ( !Network.NetworkManager.instance.isConnecting ) {
						Network.NetworkManager.instance.ConnectToServer();
					}
					yield return null;
				}

				#endregion

				// Waits at most notificationIdTimeout seconds of unscaled time for
				// NotificationManager to initialize and then goes on regardless. A value of 0 or
				// less skips the wait, and a missing manager ends it at once.
				if ( notificationIdTimeout > 0f ) {

					var elapsed = 0f;
					while ( NotificationManager.instance && !NotificationManager.instance.isInitialized ) {
						yield return null;
						elapsed = elapsed + Time.unscaledDeltaTime;

						if ( elapsed >= notificationIdTimeout ) {
							break;
						}
					}
				}

				// start system check
				if ( !string.IsNullOrEmpty( messageSystemChecking ) && DataProxy.instance ) {
					DataProxy.instance.AddLoadingLog( messageSystemChecking, true );
				}

				// Locals captured by the response callback; the coroutine polls isChecking until
				// the callback clears it.
				var isChecking = true;
				var checkOK = false;
				var needUpdate = false;

				Network.SystemInfoRequest.Send(
					(request, response) => {

						var siResponse = response.packetData as Network.SystemInfoResponse;

						// Only an OK code sets checkOK. On failure it stays false, so the outer
						// loop reconnects and sends the request again.
						if ( siResponse.ErrorCode == Network.NetworkErrorCode.OK ) {
							needUpdate = siResponse.NeedUpdate;
							checkOK = true;

							if ( !string.IsNullOrEmpty( messageSystemCheckOK ) && DataProxy.instance ) {
								DataProxy.instance.AddLoadingLog( messageSystemCheckOK, false );
							}
						}
						else {
							if ( !string.IsNullOrEmpty( messageSystemCheckFailed ) && DataProxy.instance ) {
								DataProxy.instance.AddLoadingLog( LocalizationManager.instance.Format( messageSystemCheckFailed, response.errorString ), false, true );
							}
						}

						isChecking = false;
						return;
					}
				);

				while( isChecking ) {
					yield return null;
				}

				if ( needUpdate ) {

					var wait = true;

					LogMon.Log( "AuthProcess_SystemCheck.ProcessAuthProcess() : NEED UPDATE !!!!!!" );

					if ( !string.IsNullOrEmpty( messageSystemCheckNeedUpdate ) && DataProxy.instance ) {
						DataProxy.instance.AddLoadingLog( messageSystemCheckNeedUpdate, true, true );

						var dialog = UI.DialogManager.instance.OpenCommonDialog();
						if ( dialog ) {
							dialog.title = string.Empty;
							dialog.text = messageSystemCheckNeedUpdate;
							dialog.AddLabelButton( buttonQuit, true, OnQuitApp );

							// The update button appears only when PlatformManager turns updateUrl
							// into a non-empty URL, which is passed along as the button's
							// clickArg.
							if ( !string.IsNullOrEmpty( updateUrl ) && PlatformManager.instance ) {
								var url = PlatformManager.instance.GetPlatformData(updateUrl);
								if ( !string.IsNullOrEmpty( url ) ) {
									dialog.AddLabelButton( buttonUpdate, false, OnOpenUrl ).clickArg = url;
								}
							}
						}
						else {
							UI.UIManager.instance.AddPopupMessage( messageSystemCheckNeedUpdate, 0f );
						}
					}

					// Nothing in this method clears wait, so the step stays here once an update is
					// required, and the dialog buttons are what the user can act on.
					while( wait ) {
						yield return null;
					}
				}

				if ( checkOK ) {
					authSuccess = true;
					break;
				}
			}
		}

		protected virtual void OnQuitApp( UI.DialogBase dlg, object arg )
		{
			Application.Quit();
		}

		protected virtual void OnOpenUrl( UI.DialogBase dlg, object arg )
		{
			// The URL arrives as the button's clickArg; a null or empty value opens nothing.
			var url = arg as string;
			if ( !string.IsNullOrEmpty( url ) ) {
				Application.OpenURL( url );
			}
		}

		public virtual void SkipAuthProcess()
		{
		}

		public virtual void ClearAuthProcess()
		{
			authSuccess = false;
		}

		#endregion
	}
}
