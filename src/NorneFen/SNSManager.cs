/*
 * Coordinates the social-platform components listed in platformComponents: it keys them by
 * snsType, initializes them on Start, caches SNSUser objects per platform, and tracks each
 * platform's login and server-authentication state. Platforms report back through ResultLogin and
 * ResultLogout. A successful login fetches or creates the local user and can start a coroutine
 * that waits for the platform's auth values and sends them to the server. OnResponseAuthSns then
 * confirms the link, logs the platform out, or opens a dialog offering to switch to an already
 * linked game account, which restarts the app. Login and logout results end in ChangedLoginStatus,
 * which raises onChangeLoginStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine;

namespace NorneFen
{
	namespace SNS
	{
		public class SNSManager : ManagerBase<SNSManager>
		{
			/// <summary>
			/// Raised from ChangedLoginStatus after each login or logout result handled here, with
			/// the platform whose state changed.
			/// </summary>
			public static EventDelegates1<ISNSPlatformBase> onChangeLoginStatus = new EventDelegates1<ISNSPlatformBase>();
			/// <summary>
			/// Raised when a friend-list refresh finishes. It carries Guid.Empty when no user was
			/// given or the response had no friends payload, and the user id otherwise.
			/// </summary>
			public static EventDelegates1<Guid> onRefreshFriendList = new EventDelegates1<Guid>();

			/// <summary>
			/// When true, Start calls Initialize on each listed platform whose isEnabled is true.
			/// </summary>
			public bool initializeOnStart = true;

			/// <summary>
			/// When true, a game-server login authenticates every logged-in platform that can
			/// authenticate, and each successful platform login starts authentication as well.
			/// </summary>
			public bool authenticateLoginUser = true;

			/// <summary>
			/// When true, Start registers OnLoggedIn with LoginManager, and OnLoggedIn uploads the
			/// info values of each linked SNS user.
			/// </summary>
			public bool updateServerSnsInfo = true;
			/// <summary>
			/// Dialog opened when the server answers AlreadyConnected. If it is empty, that case
			/// logs an error and logs the platform out.
			/// </summary>
			[DialogType]
			public string authenticateLoginDialog;
			
			/// <summary>
			/// Formatted with the response error code and error string for a popup when the
			/// authentication request fails; if it is empty, no popup is shown.
			/// </summary>
			[Localization]
			public string authenticateFailedFormat;
			/// <summary>
			/// Popup text for a NotMatched result; if it is empty, the platform is still logged out
			/// but no popup is shown.
			/// </summary>
			[Localization]
			public string authenticateNotMatched;

			//Components
			[EditorButton("RefreshPlatforms")]
			public bool refreshPlatforms;
			/// <summary>
			/// Only entries that implement ISNSPlatformBase reach the lookups built from this list.
			/// </summary>
			public List<Component> platformComponents = new List<Component>();
			/// <summary>
			/// Rebuilt lazily by platformDict and platformList whenever its count differs from
			/// platformComponents.
			/// </summary>
			private Dictionary<string, ISNSPlatformBase> mPlatformDict;
			private List<ISNSPlatformBase> mPlatformList;

			/// <summary>
			/// Per-platform cache of SNSUser objects keyed by user id. It is filled only through
			/// GetUser with add set to true, and nothing here removes entries.
			/// </summary>
			protected Dictionary<ISNSPlatformBase, Dictionary<string, SNSUser>> mSnsUsers = new Dictionary<ISNSPlatformBase, Dictionary<string, SNSUser>>();

			/// <summary>
			/// Scratch dictionary reused for each authentication request; it is cleared before
			/// every fill.
			/// </summary>
			private Dictionary<string, object> mAuthSnsValues = new Dictionary<string, object>();

			/// <summary>
			/// Platforms whose admin section is expanded.
			/// </summary>
			private HashSet<ISNSPlatformBase> mOpenedAdminPlatform = new HashSet<ISNSPlatformBase>();
			/// <summary>
			/// Scratch dictionary refilled on each admin draw.
			/// </summary>
			private Dictionary<string, object> mAdminAuthValues = new Dictionary<string, object>();

			/// <summary>
			/// Type that GetUser instantiates through Activator, so it needs a parameterless
			/// constructor. If it does not derive from SNSUser, the cast yields null, and GetUser
			/// logs an error and returns null.
			/// </summary>
			public virtual Type userType { get { return typeof(SNSUser); } }

			public List<ISNSPlatformBase> platformList
			{
				get
				{
					// The count check catches components that were added or removed. A listed
					// component that is not a platform keeps the counts unequal, so the lookups
					// are rebuilt on every access.
					if (mPlatformList == null || mPlatformList.Count != platformComponents.Count)
					{
						BuildPlatformDict();
					}
					return mPlatformList;
				}
			}

			public Dictionary<string, ISNSPlatformBase> platformDict
			{
				get
				{
					if (mPlatformDict == null || mPlatformDict.Count != platformComponents.Count)
					{
						BuildPlatformDict();
					}
					return mPlatformDict;
				}
			}

			/// <summary>
			/// Editor-button action. It replaces the list with the enabled child components that
			/// implement ISNSPlatformBase, including those on inactive objects (the true argument).
			/// </summary>
			public void RefreshPlatforms()
			{
				platformComponents.Clear();
				MonoBehaviour[] components = Array.ConvertAll(GetComponentsInChildren(typeof(ISNSPlatformBase), true), c => c as MonoBehaviour);
				for (int i = 0; i < components.Length; ++i)
				{
					if (components[i].enabled)
					{
						platformComponents.Add(components[i]);
					}
				}
			}

			protected void BuildPlatformDict()
			{
				// Dictionary.Add throws on a repeated key, so each platform must report a distinct
				// snsType.
				mPlatformDict = new Dictionary<string, ISNSPlatformBase>();
				mPlatformList = new List<ISNSPlatformBase>();
				for (int i = 0; i < platformComponents.Count; ++i)
				{
					ISNSPlatformBase sns = platformComponents[i] as ISNSPlatformBase;
					if (sns != null)
					{
						mPlatformDict.Add(sns.snsType, sns);
						mPlatformList.Add(sns);
					}
				}
			}

			public override void OnPostAwake()
			{
				var activePlatform = Social.Active;
				base.OnPostAwake();
			}

			/// <summary>
			/// Initialization runs here rather than in Awake, so every platform component has
			/// already gone through its own Awake.
			/// </summary>
			protected virtual void Start()
			{
				// The delegate is registered only if a LoginManager exists at Start; OnDestroy
				// removes it again.
				if (updateServerSnsInfo && ManagerBase<LoginManager>.instance)
				{
					ManagerBase<LoginManager>.instance.AddLoginDelegate(this.OnLoggedIn);
				}

				if (initializeOnStart)
				{
					for (int i = 0; i < platformList.Count; ++i)
					{
						ISNSPlatformBase sns = platformList[i];
						if (sns != null && sns.isEnabled)
						{
							sns.Initialize();
						}
					}
				}
			}

			protected virtual void OnDestroy()
			{
				if (ManagerBase<LoginManager>.instance)
				{
					ManagerBase<LoginManager>.instance.RemoveLoginDelegate(this.OnLoggedIn);
				}
			}

			/// <summary>
			/// Called by LoginManager after a game-server login. Each SNS user linked to the login
			/// user first syncs with its platform. When that user is the platform's current local
			/// user, the platform is marked authenticated and its info values are uploaded. After
			/// that, every logged-in platform that can authenticate is asked to do so.
			/// </summary>
			protected virtual void OnLoggedIn(LoginUser loginUser)
			{
				LogMon.Log("SNSManager.OnLoggedIn() : LoginUser (" + loginUser.userId.ToString() + ")");
				//update sns infos on the server with updated runtime infos
				if (updateServerSnsInfo)
				{
					for (int i = 0; i < loginUser.snsUsers.Count; ++i)
					{
						SNSUser snsUser = loginUser.snsUsers[i];
						snsUser.snsPlatform.OnLoggedIn(loginUser, snsUser);
						// A linked user counts only when it is the platform's own local user; a
						// platform logged in as someone else is left alone.
						if (snsUser.snsPlatform.isLoggedIn && snsUser.snsPlatform.localUser == snsUser)
						{
							snsUser.snsPlatform.isAuthenticated = true;
							StartCoroutine(ProcessSendSnsInfoValues(snsUser));
						}
					}
				}
				//authenticate logged in platforms
				if (authenticateLoginUser)
				{
					foreach (ISNSPlatformBase sns in platformList)
					{
						if (sns == null || !sns.isLoggedIn) continue;

						if (sns.canAuthenticate)
						{
							sns.Authenticate();
						}
					}
				}
			}

			//#server request
			public IEnumerator ProcessSendSnsInfoValues(SNSUser snsUser)
			{
				//sns status check
				if (snsUser.snsPlatform.localUser != snsUser)
				{
					// Nothing is sent for a user who is not the platform's current local user.
					yield break;
				}

				LogMon.Log("SNSManager.ProcessSendSnsInfoValues() Start : SNSPlatform (" + (snsUser.snsPlatform != null ? snsUser.snsPlatform.snsType : "null") + "), SNSUser (" + snsUser.name + ")");

				// The dictionary is pooled, cleared before use and returned at the end. Auth-value
				// preparation is awaited first, so the info values are filled only after it
				// completes.
				Dictionary<string, string> infoValues = ObjectPoolManager.New<Dictionary<string, string>>(int.MaxValue);
				infoValues.Clear();
				yield return ProcessPrepareAuthValues(snsUser.snsPlatform);
				snsUser.snsPlatform.FillInfoValues(infoValues);
				// No response callback is passed, so the result of this upload is not handled
				// here.
				UpdateSNSInfoRequest.Send(snsUser.loginUser.userId, snsUser.snsPlatform.snsType, infoValues);
				infoValues.Clear();
				ObjectPoolManager.Return(infoValues);
				LogMon.Log("SNSManager.ProcessSendSnsInfoValues() End : SNSPlatform (" + (snsUser.snsPlatform != null ? snsUser.snsPlatform.snsType : "null") + "), SNSUser (" + snsUser.name + ")");
			}

			/// <summary>
			/// Lets only one preparation run per platform at a time. The first caller sets
			/// isPreparingAuthValues and runs the platform's routine. Later callers poll once per
			/// frame until the flag clears and then continue without running it again. For example,
			/// ProcessSendSnsInfoValues and ProcessAuthenticateSNS started together for one
			/// platform share a single preparation.
			/// </summary>
			public virtual IEnumerator ProcessPrepareAuthValues(ISNSPlatformBase platform)
			{
				if (platform.isPreparingAuthValues)
				{
					while (platform.isPreparingAuthValues)
					{
						yield return 0;
					}
				}
				else
				{
					platform.isPreparingAuthValues = true;
					yield return platform.ProcessPrepareAuthValues();
					platform.isPreparingAuthValues = false;
				}
			}

			/// <summary>
			/// Returns null for an unknown snsType. A null snsType throws from the dictionary
			/// lookup.
			/// </summary>
			public ISNSPlatformBase GetPlatform(string snsType)
			{
				ISNSPlatformBase snsPlatform;
				if (platformDict.TryGetValue(snsType, out snsPlatform))
				{
					return snsPlatform;
				}
				return null;
			}

			/// <summary>
			/// Returns null when no platform has this snsType; otherwise it defers to the platform
			/// overload.
			/// </summary>
			public SNSUser GetUser(string userId, string snsType, bool add = true)
			{
				ISNSPlatformBase snsPlatform = GetPlatform(snsType);
				if (snsPlatform == null)
				{
					return null;
				}
				return GetUser(userId, snsPlatform, add);
			}
			/// <summary>
			/// Finds or creates the cached SNSUser for a platform and id. With add false, nothing
			/// is created, and an unseen platform or id gives null. With add true, a new user
			/// receives the id and is cached before the platform's InitSNSUser runs, and later
			/// calls return that same object.
			/// </summary>
			public SNSUser GetUser(string userId, ISNSPlatformBase platform, bool add)
			{
				Dictionary<string, SNSUser> users;
				if (!mSnsUsers.TryGetValue(platform, out users))
				{
					if (!add) return null;
					users = new Dictionary<string, SNSUser>();
					mSnsUsers.Add(platform, users);
				}

				SNSUser user;
				if (users.TryGetValue(userId, out user))
				{
					return user;
				}
				else if (add)
				{
					user = Activator.CreateInstance(userType) as SNSUser;
					if (user == null)
					{
						LogMon.LogError("SNSManager.GetUser() error : Activator.CreateInstance() failed (" + userType.ToString() + ") !!!");
						return null;
					}
					user.id = userId;
					users.Add(userId, user);
					platform.InitSNSUser(user);
					return user;
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// Builds a new dictionary on each call. SnsType is added only when the platform filled
			/// at least one value, so an unknown or valueless platform yields an empty dictionary.
			/// A platform must not fill a SnsType key itself, because Add would throw.
			/// </summary>
			public Dictionary<string, object> GetAuthValues(string snsType)
			{
				Dictionary<string, object> authValues = new Dictionary<string, object>();
				ISNSPlatformBase snsPlatform = GetPlatform(snsType);
				if (snsPlatform != null)
				{
					snsPlatform.FillAuthValues(authValues);
					if (authValues.Count > 0)
					{
						authValues.Add("SnsType", snsPlatform.snsType);
					}
				}
				return authValues;
			}

			/// <summary>
			/// Logs out each platform that is logged in or still logging in, unless its snsType is
			/// in exceptions; null means no exceptions.
			/// </summary>
			public void LogoutAllPlatforms(List<string> exceptions = null)
			{
				LogMon.Log("SNSManager.LogoutAllPlatforms () : Exceptions (" + (exceptions != null ? exceptions.Concat() : "null") + ")");
				for (int i = 0; i < platformList.Count; ++i)
				{
					if (platformList[i] != null)
					{
						if (platformList[i].isLoggedIn || platformList[i].isLoggingIn)
						{
							if (exceptions == null || !exceptions.Contains(platformList[i].snsType))
							{
								platformList[i].Logout();
							}
						}
					}
				}
			}

			/// <summary>
			/// Returns false and does nothing for a null platform or one that cannot authenticate.
			/// Otherwise it starts authentication and returns true at once, before the server
			/// answers.
			/// </summary>
			public bool _AuthenticateUser(ISNSPlatformBase snsPlatform)
			{
				if (snsPlatform == null)
				{
					return false;
				}
				if (!snsPlatform.canAuthenticate)
				{
					return false;
				}
				StartCoroutine(ProcessAuthenticateSNS(snsPlatform));
				return true;
			}

			/// <summary>
			/// Called by a platform when its login attempt finishes. An error goes straight to
			/// failure handling, and so does a missing user id, which becomes the error Invalid
			/// UserId. Otherwise the local user is fetched or created, asked to refresh its info,
			/// and possibly authenticated.
			/// </summary>
			public void ResultLogin(ISNSPlatformBase snsPlatform, string error, string snsUserId)
			{
				if (debug) LogMon.Log(string.Format("SNSManager.ResultLogin() : Platform({0}), UserId({1}), Error({2})", snsPlatform.snsType, !string.IsNullOrEmpty(snsUserId) ? snsUserId : string.Empty, !string.IsNullOrEmpty(error) ? error : string.Empty));

				if (!string.IsNullOrEmpty(error))
				{
					OnResultLogin(snsPlatform, error);
					return;
				}
				else if (string.IsNullOrEmpty(snsUserId))
				{
					OnResultLogin(snsPlatform, "Invalid UserId");
					return;
				}
				snsPlatform.localUser = GetUser(snsUserId, snsPlatform, true);
				snsPlatform.localUser.InvokeUserInfo(false);
				// authenticateAfterLogin is a one-shot request. It is cleared before the coroutine
				// starts, so a later login authenticates only if the flag is set again or the
				// global option is on.
				if (authenticateLoginUser || snsPlatform.authenticateAfterLogin)
				{
					snsPlatform.authenticateAfterLogin = false;
					StartCoroutine(ProcessAuthenticateSNS(snsPlatform));
				}
				
				// The error is empty here, so this reports success. Any authentication started
				// above finishes later in OnResponseAuthSns.
				OnResultLogin(snsPlatform, error);
			}
			
			/// <summary>
			/// Clears isLoggingIn and reports the outcome. On an error, the local user (if any)
			/// hears both a failed login and a clean logout and is then detached from the platform.
			/// On success, it hears an empty error. Either way, the change is broadcast.
			/// </summary>
			private void OnResultLogin(ISNSPlatformBase snsPlatform, string error)
			{
				snsPlatform.isLoggingIn = false;
				if (!string.IsNullOrEmpty(error))
				{
					if (snsPlatform.localUser != null)
					{
						snsPlatform.localUser.OnResultLogin(error);
						snsPlatform.localUser.OnResultLogout(string.Empty);
					}
					snsPlatform.localUser = null;
				}
				else if (snsPlatform.localUser != null)
				{
					snsPlatform.localUser.OnResultLogin(string.Empty);
				}
				ChangedLoginStatus(snsPlatform);
			}

			/// <summary>
			/// Handles a platform's logout result. An empty error clears isAuthenticated, and a
			/// failed logout keeps it. If the platform still reports isLoggedIn, the local user is
			/// kept and told the error; otherwise it is told of a clean logout and detached.
			/// </summary>
			public void ResultLogout(ISNSPlatformBase snsPlatform, string error)
			{
				snsPlatform.isLoggingIn = false;
				snsPlatform.isAuthenticating = false;
				if (string.IsNullOrEmpty(error))
				{
					snsPlatform.isAuthenticated = false;
				}
				if (snsPlatform.isLoggedIn)
				{
					if (snsPlatform.localUser != null)
					{
						snsPlatform.localUser.OnResultLogout(error);
					}
				}
				else if (snsPlatform.localUser != null)
				{
					snsPlatform.localUser.OnResultLogout(string.Empty);
					snsPlatform.localUser = null;
				}
				ChangedLoginStatus(snsPlatform);
			}

			/// <summary>
			/// Logs an error when isLoggedIn and localUser disagree (logged in without a user, or
			/// logged out with one), but raises onChangeLoginStatus in every case.
			/// </summary>
			public void ChangedLoginStatus(ISNSPlatformBase snsPlatform)
			{
				if (debug) LogMon.Log("<color=#ff00ff>SNSManager.ChangedLoginStatus() : Platform(" + snsPlatform.snsType + "), Status(" + (snsPlatform.isLoggedIn ? "LoggedIn" : snsPlatform.isLoggingIn ? "LoggingIn" : string.Empty) + ")</color>");

				if (snsPlatform.isLoggedIn)
				{
					if (snsPlatform.localUser == null)
					{
						LogMon.LogError("SNSManager.ChangedLoginStatus() error : Platform(" + snsPlatform.snsType + "), LoggedIn, localUser is null !!!");
					}
				}
				else
				{
					if (snsPlatform.localUser != null)
					{
						LogMon.LogError(string.Format("SNSManager.ChangedLoginStatus() error : Platform({0}), LoggedOut, localUser ({1}) !!!", snsPlatform.snsType, snsPlatform.localUser.id != null ? snsPlatform.localUser.id : string.Empty));
					}
				}

				onChangeLoginStatus.Invoke(snsPlatform);
			}

			/// <summary>
			/// Sends the platform's auth values to the server for the current game user, and the
			/// reply arrives in OnResponseAuthSns. With no game user (an empty selfUserId), it
			/// stops before isAuthenticating is set.
			/// </summary>
			protected virtual IEnumerator ProcessAuthenticateSNS(ISNSPlatformBase snsPlatform)
			{
				LogMon.Log("SNSManager.ProcessAuthenticateSNS () Start : SNSPlatform (" + snsPlatform.snsType + ")");
				Guid userId = LoginManager.instance.selfUserId;
				if (userId == Guid.Empty)
				{
					yield break;
				}

				snsPlatform.isAuthenticating = true;
				// -- rsp, add prepare authentication values
				yield return ProcessPrepareAuthValues(snsPlatform);

				// The values are read only after preparation, so they include what preparation
				// produced.
				mAuthSnsValues.Clear();
				snsPlatform.FillAuthValues(mAuthSnsValues);
				AuthenticateSNSRequest.Send(userId, snsPlatform.snsType, mAuthSnsValues, OnResponseAuthSns);
				LogMon.Log("SNSManager.ProcessAuthenticateSNS () End : SNSPlatform (" + snsPlatform.snsType + ")");
			}

			/// <summary>
			/// Overload for callers that hold only a type name. An unknown type ends at once
			/// without waiting.
			/// </summary>
			public IEnumerator ProcessPrepareAuthValues(string snsType)
			{
				ISNSPlatformBase snsPlatform = GetPlatform(snsType);
				if (snsPlatform == null)
				{
					yield break;
				}
				yield return ProcessPrepareAuthValues(snsPlatform);
			}

			/// <summary>
			/// Finds the platform from the request's SnsType, clears isAuthenticating and branches
			/// on the result. A transport error shows the failure popup if one is configured and
			/// logs out unless it was a timeout. Failed and NotMatched log out, NotMatched with its
			/// popup. Connected marks the platform authenticated and reports login success.
			/// AlreadyConnected opens the confirmation dialog. Any other result leaves the platform
			/// as it is.
			/// </summary>
			protected virtual void OnResponseAuthSns(RequestPacket request, ResponsePacket response)
			{
				if (debug) LogMon.Log("<color=#ff00ff>SNSManager.OnResponseAuthSns()</color>");

				AuthenticateSNSRequest authRequest = request.packetData as AuthenticateSNSRequest;
				ISNSPlatformBase snsPlatform = GetPlatform(authRequest.SnsType);
				snsPlatform.isAuthenticating = false;

				// -- rsp, errorcode = 0
				if (response.errorCode != NetworkErrorCode.OK)
				{
					if (debug) LogMon.Log("<color=#ff00ff>SNSManager.OnResponseAuthSns() response : " + response.errorCode.ToString() + "</color>");
					if (!string.IsNullOrEmpty(authenticateFailedFormat) && UIManager.instance)
					{
						UIManager.instance.AddPopupMessage(LocalizationManager.instance.Format(authenticateFailedFormat, response.errorCode, response.errorString));
					}
					if (response.errorCode != NetworkErrorCode.TIMEOUT) //네트워크 타임아웃이면 최종 로그인 완료.
					{
						snsPlatform.Logout();
					}
					return;
				}

				AuthenticateSNSResponse authSnsResponse = response.packetData as AuthenticateSNSResponse;
				if (debug) LogMon.Log("<color=#ff00ff>SNSManager.OnResponseAuthSns() : Platform (" + snsPlatform.snsType + ") AuthResult (" + authSnsResponse.AuthResult + ")</color>");
                
				//인증실패. 로그아웃 요청
				if (authSnsResponse.AuthResult == AuthenticateSNSResult.Failed)
				{
					LogMon.LogWarning("SNSManager.OnResponseAuthSns() warning : AuthResult is Failed !!!");
					snsPlatform.Logout();
					return;
				}
				//인증 실패. 계정 데이터 불일치. 로그아웃 요청
				if(authSnsResponse.AuthResult == AuthenticateSNSResult.Failed)
                {
					LogMon.LogWarning("SNSManager.OnResponseAuthSns() warning : AuthResult is NotMatched !!!");
					snsPlatform.Logout();
					return;
				}
				if(authSnsResponse.AuthResult == AuthenticateSNSResult.NotMatched)
				{
					if (!string.IsNullOrEmpty(authenticateNotMatched) && UIManager.instance)
					{
						UIManager.instance.AddPopupMessage(authenticateNotMatched);
					}
					snsPlatform.Logout();
					return;
				}
				if (authSnsResponse.AuthResult == AuthenticateSNSResult.Connected)
				{
					snsPlatform.isAuthenticated = true;
					OnResultLogin(snsPlatform, string.Empty);
					return;
				}
				//이미 연결된 LoginUser가 있다. 연결된 userId로 재로그인 확인 요청
				if (authSnsResponse.AuthResult == AuthenticateSNSResult.AlreadyConnected)
				{
					// Without a dialog the player cannot choose, so the platform is logged out
					// instead.
					if (string.IsNullOrEmpty(authenticateLoginDialog))
					{
						LogMon.LogError("SNSManager.OnResponseAuthSns() error : Please Set AuthenticateLoginDialog !!!");
						snsPlatform.Logout();
						return;
					}
					UIDlgAuthenticateSNS dialog = DialogManager.instance.OpenDialog<UIDlgAuthenticateSNS>(authenticateLoginDialog);
					if (!dialog)
					{
						LogMon.LogError("SNSManager.OnResponseAuthSns() error : AuthenticateLoginDialog (" + authenticateLoginDialog + ") is invalid !!!");
						snsPlatform.Logout();
						return;
					}
					// Set again after the reset above so that the platform counts as
					// authenticating while the dialog is open; OnClickAuthConfirm and
					// OnClickAuthCancel clear it.
					snsPlatform.isAuthenticating = true;
					dialog.snsPlatform = snsPlatform;
					dialog.connectedUserId = authSnsResponse.ConnectedUserId;
					dialog.connectedDescription = authSnsResponse.ConnectedDescription;
					dialog.onClickOK.Add(this.OnClickAuthConfirm);
					dialog.onClickCancel.Add(this.OnClickAuthCancel);
				}
			}

			/// <summary>
			/// The player chose the game account already linked to this platform. The linked id is
			/// saved through the login selector if there is one, else through LoginManager, before
			/// the restart, so it is in place when the app starts again. Login success is reported,
			/// all dialogs close and every other platform is logged out first.
			/// </summary>
			protected virtual void OnClickAuthConfirm(ISNSPlatformBase snsPlatform, Guid connectedUserId)
			{
				snsPlatform.isAuthenticating = false;
				if (ManagerBase<LoginManager>.instance.loginSelector)
				{
					ManagerBase<LoginManager>.instance.loginSelector.SetSavedUserId(connectedUserId);
				}
				else
				{
					ManagerBase<LoginManager>.instance.SaveLoginInfo(connectedUserId);
				}
				OnResultLogin(snsPlatform, string.Empty);
				DialogManager.instance.CloseAllDialogs();
				for (int i = 0; i < platformList.Count; ++i)
				{
					ISNSPlatformBase p = platformList[i];
					if (p == null || p == snsPlatform)
					{
						continue;
					}

					// Logout other platforms
					p.Logout();
				}
				// Restart Application
				ManagerBase<AppManager>.instance.Restart();
			}

			/// <summary>
			/// Declining the switch clears the authenticating flag and logs the platform out.
			/// </summary>
			protected virtual void OnClickAuthCancel(ISNSPlatformBase snsPlatform)
			{
				snsPlatform.isAuthenticating = false;
				snsPlatform.Logout();
			}

			/// <summary>
			/// Starts the refresh and returns at once; listeners learn the outcome through
			/// onRefreshFriendList.
			/// </summary>
			public void RefreshSNSFriendList(Guid userId)
			{
				StartCoroutine(ProcessSendFriendList(userId));
			}

			/// <summary>
			/// An empty id reports Guid.Empty at once. Otherwise the info values of each SNS user
			/// linked to the game user are sent in turn, each after its auth-value preparation, and
			/// only then is the friends request sent.
			/// </summary>
			protected virtual IEnumerator ProcessSendFriendList(Guid userId)
			{
				if (userId == Guid.Empty)
				{
					onRefreshFriendList.Invoke(userId);
					yield break;
				}

				LoginUser loginUser = LoginManager.instance.GetUser(userId);
				if (loginUser != null)
				{
					for (int i = 0; i < loginUser.snsUsers.Count; ++i)
					{
						yield return SNSManager.instance.ProcessSendSnsInfoValues(loginUser.snsUsers[i]);
					}
				}
				SNSFriendsRequest.Send(userId, this.OnResponseFriends);
			}

			/// <summary>
			/// A missing or mistyped payload reports Guid.Empty. Otherwise the user id comes from
			/// the response and falls back to the original request's id when the response carries
			/// Guid.Empty.
			/// </summary>
			protected virtual void OnResponseFriends(RequestPacket request, ResponsePacket response)
			{
				SNSFriendsResponse friendsResponse = response.packetData as SNSFriendsResponse;
				if (friendsResponse == null)
				{
					onRefreshFriendList.Invoke(Guid.Empty);
					return;
				}

				SNSFriendsRequest friendsRequest = response.request.packetData as SNSFriendsRequest;
				Guid userId = friendsResponse.UserId;
				if (userId == Guid.Empty && friendsRequest != null)
				{
					userId = friendsRequest.UserId;
				}

				// An error is told to the listeners as a success is, with the lists as they were:
				// sent again at once, the request would repeat for as long as the server fails.
				onRefreshFriendList.Invoke(userId);
			}

			//----- admin

			public override bool hasAdminContent
			{
				get
				{
					return true;
				}
			}

			public override void OnDrawAdmin()
			{
				base.OnDrawAdmin();
				for (int i = 0; i < platformDict.Count; ++i)
				{
					ISNSPlatformBase platform = platformList[i];
					DrawAdminPlatform(platform);
				}
			}

			/// <summary>
			/// Draws a header with the login state (LoggedIn before LoggingIn) and the auth state
			/// (Authenticated before Authenticating), plus an Open/Close toggle. When the section
			/// is open, it lists every cached SNSUser of the platform and the platform's current
			/// auth values.
			/// </summary>
			protected virtual void DrawAdminPlatform(ISNSPlatformBase platform)
			{
				UnityGUI.BeginHorizontal();
				UnityGUI.Label(string.Format("--------- {0} ---------", platform.snsType), string.Empty);
				string loginStatus = "LoggedOut";
				string authStatus = "UnAuth";
				if (platform.isLoggedIn)
				{
					loginStatus = "LoggedIn";
				}
				else if (platform.isLoggingIn)
				{
					loginStatus = "LoggingIn";
				}
				if (platform.isAuthenticated)
				{
					authStatus = "Authenticated";
				}
				else if (platform.isAuthenticating)
				{
					authStatus = "Authenticateing";
				}
				UnityGUI.Label(string.Format("{0} / {1}, LocalUser - {2}", loginStatus, authStatus, platform.localUser != null && platform.localUser.id != null ? platform.localUser.id : string.Empty), string.Empty);
				// Contains is tested in both branches, so exactly one button is drawn per frame;
				// clicking it flips the platform's membership in mOpenedAdminPlatform.
				if (mOpenedAdminPlatform.Contains(platform) && UnityGUI.Button("Close"))
				{
					mOpenedAdminPlatform.Remove(platform);
				}
				else if (!mOpenedAdminPlatform.Contains(platform) && UnityGUI.Button("Open"))
				{
					mOpenedAdminPlatform.Add(platform);
				}
				UnityGUI.EndHorizontal();

				if (mOpenedAdminPlatform.Contains(platform))
				{
					Dictionary<string, SNSUser> users;
					if (mSnsUsers.TryGetValue(platform, out users))
					{
						foreach (KeyValuePair<string, SNSUser> pair in users)
						{
							pair.Value.DrawAdmin();
						}
					}
					UnityGUI.Label("--- Auth Values ---", string.Empty);
					// Cleared and refilled on every draw, so the list shows the platform's values
					// as they are now.
					mAdminAuthValues.Clear();
					platform.FillAuthValues(mAdminAuthValues);
					foreach (KeyValuePair<string, object> pair in mAdminAuthValues)
					{
						UnityGUI.Label(string.Format("    {0} : {1}", pair.Key, pair.Value != null ? pair.Value.ToString() : string.Empty), string.Empty);
					}
				}
			}
		}
	}
}
