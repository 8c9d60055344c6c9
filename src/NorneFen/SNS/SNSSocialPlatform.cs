/*
 * Connects the SNS layer to Google Play Games through Unity's Social API. Initialize builds the
 * Play Games client configuration from the inspector switches and OAuth scopes, activates the
 * platform and may start a silent login. The login callback runs a coroutine that gathers the
 * server auth code and ID token, then marks the platform logged in and reports the local user id
 * to SNSManager. The tokens persist until logout clears them, and FillAuthValues and
 * FillInfoValues copy them out. User info, friends and pictures arrive through asynchronous
 * callbacks that look users up in SNSManager and attach their IUserProfile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using NorneFen.Util;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;

namespace NorneFen.SNS
{
	public class UserData_SocialPlatform : ISNSUserPlatformData
	{
		#region Fields
		/// <summary>
		/// GetId, GetName and GetPicture dereference this, so it must be assigned by the user-info
		/// or friend-list callbacks before they are called.
		/// </summary>
		public IUserProfile		userProfile;
		#endregion

		#region ISNSUserPlatformData
		public SNSUser			snsUser { get; set; }
		#endregion

		#region Override
		public override string	ToString()
		{
			return string.Format("Status : {0}, IsFriend :{1}", userProfile.state, userProfile.isFriend);
		}
		#endregion
	}

	[ExecuteInEditMode]
	public class SNSSocialPlatform : SNSPlatformBase
	{
		#region Const Variables
		/// <summary>
		/// Upper bound on requests for each token in ProcessPrepareAuthValues; a try that yields a
		/// non-empty value ends the loop early.
		/// </summary>
		public const int		GPG_AUTHVALUE_MAX_TRY = 5;
		#endregion

		#region Fields
		public bool				debug;
		public bool				useGoogleSavedGame;
		public bool				useGoogleMatch;
		public bool				useGooglePlus;
		public bool				sendGoogleAuthCode = true;
		public bool				sendGoogleIdToken = true;
		public bool				sendGoogleAccessToken = true;
		public float			accessTokenTimeout = 5f;
		/// <summary>
		/// Seconds of unscaled time that ProcessGetPicture waits for a profile image before storing
		/// whatever is there.
		/// </summary>
		public float			pictureLoadingTimeout = 5f;
		public List<string>		oAuthScopes = new List<string>();

		StringBuilder	sb = new StringBuilder();
		#endregion

		#region Implementation
		public override string	snsType { get { return "GooglePlayGames"; } }

		/// <summary>
		/// serverAuthCode and idToken are filled by ProcessPrepareAuthValues. All three tokens are
		/// emptied by OnChangeLoggedIn on logout, so within one session an existing value is reused
		/// instead of fetched again.
		/// </summary>
		public string			serverAuthCode { get; private set; }
		public string			accessToken { get; private set; }
		public string			idToken { get; private set; }

		public override Type	userDataType { get { return typeof(UserData_SocialPlatform); } }

		public override bool	canInvite { get { return false; } }

		public override string	localUserName { get { return (Social.localUser != null) ? Social.localUser.userName : base.localUserName; } }
		public override Texture2D	localUserPicture { get { return (Social.localUser != null) ? Social.localUser.image : base.localUserPicture; } }
		#endregion

		#region MonoBehaviour
		protected virtual void Awake()
		{
		}

		protected virtual void OnDestroy()
		{
		}
		#endregion

		#region ISNSUserPlatformData
		public override string GetId(ISNSUserPlatformData platformData)
		{
			return (platformData as UserData_SocialPlatform).userProfile.id;
		}

		public override string GetName(ISNSUserPlatformData platformData)
		{
			return (platformData as UserData_SocialPlatform).userProfile.userName;
		}

		public override string GetPictureURL(ISNSUserPlatformData platformData)
		{
			return string.Empty;
		}

		Texture2D s_picture;
		/// <summary>
		/// Returns at once and may return null while loading. The local player's image comes from
		/// Social.localUser, and another user's comes from the profile. If that image is not loaded
		/// yet, one ProcessGetPicture coroutine is started, guarded by snsUser.isLoadingPicture,
		/// and it later stores the image on snsUser.picture.
		/// </summary>
		public override Texture2D GetPicture(ISNSUserPlatformData platformData)
		{
			string	id = (platformData as UserData_SocialPlatform).userProfile.id;
			if (Social.localUser != null && Generic.EqualsOrdinal(id, Social.localUser.id))
				return Social.localUser.image;

			Texture2D	picture = (platformData as UserData_SocialPlatform).userProfile.image;
			if (picture)
				return picture;

			if (!platformData.snsUser.isLoadingPicture)
				StartCoroutine(ProcessGetPicture(platformData as UserData_SocialPlatform));

			return null;
		}

		IEnumerator ProcessGetPicture(UserData_SocialPlatform platformData)
		{
			platformData.snsUser.isLoadingPicture = true;
			float	elapsed = 0f;
			// Polls once per frame using unscaled time, so a zero timescale does not stall it.
			// With the default of 5 it stops after about 5 seconds even if no image arrived, then
			// copies whatever the profile holds, possibly null.
			while (elapsed < pictureLoadingTimeout && !platformData.userProfile.image)
			{
				yield return null;

				elapsed += Time.unscaledDeltaTime;
			}

			platformData.snsUser.picture = platformData.userProfile.image;

			platformData.snsUser.isLoadingPicture = false;
		}
		#endregion

		#region SNSPlatformBase
		protected override void OnChangeLoggedIn()
		{
			base.OnChangeLoggedIn();

			// Tokens belong to a session, so dropping out of the logged-in state forces
			// ProcessPrepareAuthValues to fetch fresh ones next time.
			if (!isLoggedIn)
			{
				serverAuthCode = string.Empty;
				idToken = string.Empty;
				accessToken = string.Empty;
			}
		}

		public override void Initialize()
		{
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.Initialize()</color>");

			PlayGamesClientConfiguration.Builder	builder = new PlayGamesClientConfiguration.Builder();
			if (useGoogleSavedGame)
				builder.EnableSavedGames();

			if (useGoogleMatch)
				builder.WithMatchDelegate(OnMatchGoogle);

			for (int i = 0; i < oAuthScopes.Count; ++i)
			{
				if (!string.IsNullOrEmpty(oAuthScopes[i]))
					builder.AddOauthScope(oAuthScopes[i]);
			}

			PlayGamesClientConfiguration	config = builder.Build();

			PlayGamesPlatform.InitializeInstance(config);

			PlayGamesPlatform.DebugLogEnabled = AppManager.debugMode;

			PlayGamesPlatform.Activate();

			this.OnResultInitialize(string.Empty);

			if (loginAfterInitialization && canLogin)
				Login(true);
		}

		public override void Login()
		{
			Login(false);
		}

		/// <summary>
		/// When slient is true, Play Games is asked to sign in without showing its UI; either way
		/// the result arrives later in OnResultLogin. The app stays marked paused until
		/// OnResultLogin clears the flag.
		/// </summary>
		public void Login(bool slient)
		{
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.Login()</color>");

			isLoggingIn = true;

			AppManager.isAppPaused = true;

			PlayGamesPlatform.Instance.Authenticate(OnResultLogin, slient);
		}

		/// <summary>
		/// On failure, reports the error with a null user id and stops. On success, it defers the
		/// rest to ProcessResultLogin so token fetching can span several frames.
		/// </summary>
		protected virtual void OnResultLogin(bool success)
		{
			AppManager.isAppPaused = false;
			isAuthenticating = false;
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.OnResultLogin(" + success + ") </color>");

			if (!success)
			{
				isLoggedIn = false;
				this.UpdateData("isLoggingIn", isLoggingIn);
				ManagerBase<SNSManager>.instance.ResultLogin(this, "Social Login Failed", null);
				ManagerBase<SNSManager>.instance.ChangedLoginStatus(this);

				return;
			}

			StartCoroutine(ProcessResultLogin());
		}

		protected virtual IEnumerator ProcessResultLogin()
		{
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.ProcessResultLogin()</color>");

			isAuthenticating = true;
			// Tokens are gathered before isLoggedIn becomes true, so anything reacting to the
			// login can already read them through FillAuthValues.
			yield return ManagerBase<SNSManager>.instance.ProcessPrepareAuthValues(this);
			isAuthenticating = false;

			isLoggedIn = true;
			this.UpdateData("isLoggingIn", isLoggingIn);

			ManagerBase<SNSManager>.instance.ResultLogin(this, string.Empty, Social.localUser.id);
			ManagerBase<SNSManager>.instance.ChangedLoginStatus(this);
		}

		public override void Logout()
		{
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.Logout() </color>");

			// Without a Play Games instance, the failure is reported and the login flags stay as
			// they were.
			if (PlayGamesPlatform.Instance == null)
			{
				ManagerBase<SNSManager>.instance.ResultLogout(this, "No GPG Instance");
				return;
			}

			PlayGamesPlatform.Instance.SignOut();

			isLoggingIn = false;
			isLoggedIn = false;

			ManagerBase<SNSManager>.instance.ResultLogout(this, string.Empty);
		}

		public override void InvokeUserInfo(SNSUser snsUser)
		{
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.InvokeUserInfo(" + snsUser.id + ") </color>");

			UserData_SocialPlatform	userData = snsUser.platformData as UserData_SocialPlatform;

			// The callback is not bound to this user; OnResultUserInfo matches each returned
			// profile back to its SNSUser by id through SNSManager.GetUser.
			Social.LoadUsers(new string[] { snsUser.id }, OnResultUserInfo);
		}

		protected virtual void OnResultUserInfo(IUserProfile[] profiles)
		{
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.OnResultUserInfo(" + profiles.Length + ") </color>");

			for (int i = 0; i < profiles.Length; ++i)
			{
				SNSUser	snsUser = ManagerBase<SNSManager>.instance.GetUser(profiles[i].id, this, true);
				(snsUser.platformData as UserData_SocialPlatform).userProfile = profiles[i];

				snsUser.OnResultUserInfo(string.Empty);
			}
		}

		public override void InvokeFriendList(SNSUser snsUser)
		{
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.InvokeFriendList(" + snsUser.id + ") </color>");

			if (PlayGamesPlatform.Instance == null)
			{
				snsUser.OnResultFriendList("No GPG Instance");
				return;
			}

			// Only the local player's friends can be loaded; any other user gets an error result
			// immediately.
			if (Social.localUser.id != snsUser.id)
			{
				snsUser.OnResultFriendList("Not Supported Other's Friend List");
				return;
			}

			PlayGamesPlatform.Instance.LoadFriends(Social.localUser, OnResultFriendList);
		}

		protected virtual void OnResultFriendList(bool success)
		{
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.OnResultFriendList(" + success + ") </color>");

			// Friends are read and registered even when success is false, and the overall result
			// is reported on localUser.
			IUserProfile[]	profiles = PlayGamesPlatform.Instance.GetFriends();
			for (int i = 0; i < profiles.Length; ++i)
			{
				SNSUser	snsUser = ManagerBase<SNSManager>.instance.GetUser(profiles[i].id, this, true);
				(snsUser.platformData as UserData_SocialPlatform).userProfile = profiles[i];

				snsUser.OnResultUserInfo(string.Empty);
			}

			localUser.OnResultFriendList(success ? string.Empty : "FriendList Failed");
		}

		public override void SendInvitation(SNSUser snsUser, SNSUser invitee)
		{
			if (debug) LogMon.Log("<color=#ff00ff>SNSSocialPlatform.SendInvitation(" + snsUser.id + "," + invitee.id + ") </color>");

			// Not Supported
			snsUser.OnResultInvitation(invitee, "Not Support Invitation");
		}

		public override IEnumerator ProcessPrepareAuthValues()
		{
			if (AppManager.debugMode) LogMon.Log("SNSSocialPlatform.ProcessPrepareAuthValues() : Start");

			// Wait Authentication
			while (!PlayGamesPlatform.Instance.IsAuthenticated())
			{
				yield return null;
			}

			if (sendGoogleAuthCode)
			{
				for (int i = 0; i < GPG_AUTHVALUE_MAX_TRY; ++i)
				{
					if (!string.IsNullOrEmpty(serverAuthCode))
						break;

					// A local flag captured by the callback; the loop below yields each frame
					// until the callback clears it. A failed status leaves serverAuthCode empty,
					// so the next try asks again, up to GPG_AUTHVALUE_MAX_TRY times.
					bool	isProcessing = true;
					PlayGamesPlatform.Instance.GetServerAuthCode(
						(CommonStatusCodes codes, string authCode) => 
						{
							if (codes != CommonStatusCodes.Success)
							{
								LogMon.LogError("SNSSocialPlatform.ProcessPrepareAuthValues() error : CommonStatusCodes (" + codes.ToString() + ") !!!");
							}
							else
							{
								serverAuthCode = authCode;
							}

							isProcessing = false;
						}
					);

					while (isProcessing)
						yield return null;
				}

				if (AppManager.debugMode) LogMon.Log("SNSSocialPlatform.ProcessPrepareAuthValues() : ServerAuthCode(" + (string.IsNullOrEmpty(serverAuthCode) ? "none" : "received") + ")");
			}

			if (sendGoogleIdToken)
			{
				for (int i = 0; i < GPG_AUTHVALUE_MAX_TRY; ++i)
				{
					if (!string.IsNullOrEmpty(idToken))
						break;

					bool	isProcessing = true;
					PlayGamesPlatform.Instance.GetIdToken(
						(string _idToken) => 
						{
							// Stored even when empty, in which case the loop asks again on its
							// next try.
							idToken = _idToken;

							isProcessing = false;
						}
					);

					while (isProcessing)
						yield return null;
				}

				if (AppManager.debugMode) LogMon.Log("SNSSocialPlatform.ProcessPrepareAuthValues() : IdToken(" + (string.IsNullOrEmpty(idToken) ? "none" : "received") + ")");
			}

			if (AppManager.debugMode) LogMon.Log("SNSSocialPlatform.ProcessPrepareAuthValues() : End");
		}

		public override void FillAuthValues(Dictionary<string, object> authValues)
		{
			if (!string.IsNullOrEmpty(serverAuthCode))
				authValues.Add("serverAuthCode", serverAuthCode);
			if (!string.IsNullOrEmpty(idToken))
				authValues.Add("idToken", idToken);
			if (!string.IsNullOrEmpty(accessToken))
				authValues.Add("accessToken", accessToken);

			// gamerId and userName are always added, unlike the optional tokens. Because Add
			// throws on existing keys, the dictionary must not already contain any of these names.
			authValues.Add("gamerId", PlayGamesPlatform.Instance.GetUserId());
			authValues.Add("userName", Social.localUser.userName);
		}

		public override void FillInfoValues(Dictionary<string, string> infoValues)
		{
			if (!string.IsNullOrEmpty(serverAuthCode))
				infoValues.Add("serverAuthCode", serverAuthCode);
			if (!string.IsNullOrEmpty(idToken))
				infoValues.Add("idToken", idToken);
			if (!string.IsNullOrEmpty(accessToken))
				infoValues.Add("accessToken", accessToken);

			infoValues.Add("gamerId", PlayGamesPlatform.Instance.GetUserId());
			infoValues.Add("userName", Social.localUser.userName);
		}

		public override void OnLoggedIn(LoginUser loginUser, SNSUser snsUser)
		{
			base.OnLoggedIn(loginUser, snsUser);

			// Starts a Play Games login if not logged in; if logged in while localUser is a
			// different SNSUser from the one just logged in, signs out.
			if (!isLoggedIn)
				Login();
			else if (localUser != null && localUser != snsUser)
				Logout();
		}
		#endregion

		#region SocialPlatform
		public virtual void OnMatchGoogle(TurnBasedMatch match, bool shouldAutoLaunch)
		{
		}
		#endregion
	}
}
