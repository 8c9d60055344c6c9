/*
 * Provides the shared state and decision logic for every SNS platform component. Each state flag
 * is a property whose setter goes through CheckUpdateData. When that reports true, the setter
 * pushes dependent values such as isProcessing or the local user's name and picture through
 * UpdateData, so listeners of this DataContainer see derived values refresh along with their
 * sources. The can* rules come from SNSPlatformExtension, isEnabled filters by the current
 * PlatformManager platform name, and Authenticate either starts a login first or hands off to
 * SNSManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Util;

namespace NorneFen.SNS
{
	/// <summary>
	/// 플랫폼에 구현될 Property에 정의된 Setter를 각 구현되는 Property Notity를 해준다.
	/// 하여, 구현되어질 프로퍼티에 대한 Notify를 한다는 내용
	/// </summary>
	public abstract class SNSPlatformBase : DataContainer, ISNSPlatformBase
	{
		#region Fields
		/// <summary>
		/// Exposed through loginAfterInitialization; each subclass decides in Initialize whether to
		/// honour it.
		/// </summary>
		[SerializeField]
		private bool _loginAfterInitialization = true;
		/// <summary>
		/// When non-empty, only the platform names listed here enable the component, and
		/// disabledPlatforms is ignored.
		/// </summary>
		[SerializeField]
		[Platform]
		private List<string> _enabledPlatforms = new List<string>();
		[SerializeField]
		[Platform]
		private List<string> _disabledPlatforms = new List<string>();
		#endregion

		#region Implementation
		bool	mIsInitialized;
		public virtual bool isInitialized
		{ 
			get { return mIsInitialized; }
			set { this.CheckUpdateData("isInitialized", ref mIsInitialized, value); }
		}

		bool	mIsLoggedIn;
		public virtual bool isLoggedIn
		{ 
			get { return mIsLoggedIn; }
			// The setter is protected, and OnChangeLoggedIn runs only when CheckUpdateData reports
			// a change, so subclasses react to transitions rather than to repeated writes.
			protected set { if (this.CheckUpdateData("isLoggedIn", ref mIsLoggedIn, value)) OnChangeLoggedIn(); }
		}

		bool	mIsLoggingIn;
		public virtual bool isLoggingIn
		{
			get { return mIsLoggingIn; }
			// isProcessing is computed by SNSPlatformExtension from state such as this flag, so it
			// is republished whenever this flag changes.
			set { if (this.CheckUpdateData("isLoggingIn", ref mIsLoggingIn, value)) this.UpdateData("isProcessing", isProcessing); }
		}

		bool	mIsAuthenticating;
		public virtual bool isAuthenticating
		{
			get { return mIsAuthenticating; }
			set { if (this.CheckUpdateData("isAuthenticating", ref mIsAuthenticating, value)) this.UpdateData("isProcessing", isProcessing); }
		}

		bool	mIsAuthenticated;
		public virtual bool isAuthenticated
		{ 
			get { return mIsAuthenticated; }
			set { this.CheckUpdateData("isAuthenticated", ref mIsAuthenticated, value); }
		}

		SNSUser	mLocalUser;
		public virtual SNSUser localUser
		{ 
			get { return mLocalUser; }
			// localUserName and localUserPicture are computed from localUser, so they are
			// republished together with it.
			set { if (this.CheckUpdateData("localUser", ref mLocalUser, value))
				{
					this.UpdateData("localUserName", localUserName);
					this.UpdateData("localUserPicture", localUserPicture);
				} }
		}

		public virtual string localUserName
		{ 
			get { return (localUser != null ? localUser.name : string.Empty); }
		}

		public virtual Texture2D localUserPicture
		{ 
			get { return (localUser != null ? localUser.picture : null); }
		}
		#endregion

		#region ISNSPlatform
		public abstract string		snsType { get; }
		public abstract Type		userDataType { get; }

		public abstract bool		canInvite { get; }

		public virtual bool			isProcessing { get { return SNSPlatformExtension.IsProcessing(this); } }

		public virtual bool			canLogin { get { return SNSPlatformExtension.CanLogin(this); } }
		public virtual bool			canLogout { get { return SNSPlatformExtension.CanLogout(this); } }

		public virtual bool			canAuthenticate { get { return SNSPlatformExtension.CanAuthenticate(this); } }
		public virtual bool			canUnauthenticate { get { return SNSPlatformExtension.CanUnauthenticate(this); } }

		public virtual bool			authenticateAfterLogin { get; set; }

		public virtual bool			loginAfterInitialization { get { return _loginAfterInitialization; } }

		public List<string>			enabledPlatforms { get { return _enabledPlatforms; } }
		public List<string>			disabledPlatforms { get { return _disabledPlatforms; } }

		public virtual bool			isEnabled
		{
			get
			{
				// A missing PlatformManager or an empty name enables the component. For example,
				// platform "Android" with enabledPlatforms ["iOS"] gives false whatever
				// disabledPlatforms holds. With enabledPlatforms empty and disabledPlatforms
				// ["Android"], it also gives false.
				string	platformName = (ManagerBase<PlatformManager>.instance ? ManagerBase<PlatformManager>.instance.platformName : string.Empty);
				if (string.IsNullOrEmpty(platformName))
					return true;

				if (enabledPlatforms.Count > 0)
					return enabledPlatforms.Contains(platformName);

				if (disabledPlatforms.Count > 0)
					return !disabledPlatforms.Contains(platformName);

				return true;
			}
		}

		public abstract void Initialize();
		public abstract void Login();
		public abstract void Logout();

		public abstract void InvokeUserInfo(SNSUser snsUser);
		public abstract void InvokeFriendList(SNSUser snsUser);
		public abstract void SendInvitation(SNSUser snsUser, SNSUser invitee);
		#endregion

		#region Other Callbacks
		protected virtual void OnChangeLoggedIn()
		{
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// If not yet logged in but login is possible, it sets authenticateAfterLogin, calls Login
		/// and returns true at once. Otherwise it needs a localUser and canAuthenticate, then
		/// returns whatever SNSManager._AuthenticateUser returns.
		/// </summary>
		public virtual bool Authenticate()
		{
			LogMon.Log("SNSPlatformBase.Authenticate() : SNSPlatform (" + snsType + "), SNSUser (" + (localUser != null ? localUser.name : "null") + ")");

			if (!isLoggedIn && canLogin)
			{
				authenticateAfterLogin = true;
				Login();

				return true;
			}

			if (localUser == null)
				return false;

			if (!canAuthenticate)
			{
				LogMon.LogError("SNSPlatformBase.Authenticate() : SNSplatform (" + snsType + ").canAuthenticate is false !!!");

				return false;
			}

			return ManagerBase<SNSManager>.instance._AuthenticateUser(this);
		}

		/// <summary>
		/// Clears both authentication flags before logging out, so listeners see the platform
		/// unauthenticated even if Logout then reports an error. It returns false only when
		/// canUnauthenticate forbids the call.
		/// </summary>
		public virtual bool UnAuthenticate()
		{
			if (!canUnauthenticate)
				return false;

			isAuthenticated = false;
			isAuthenticating = false;

			if (canLogout)
				Logout();

			return true;
		}

		/// <summary>
		/// The default finishes immediately; SNSSocialPlatform overrides it to fetch the tokens
		/// that its FillAuthValues later copies out.
		/// </summary>
		public virtual IEnumerator ProcessPrepareAuthValues()
		{
			yield break;
		}

		public virtual void OnLoggedIn(LoginUser loginUser, SNSUser snsUser)
		{
			LogMon.Log("SNSPlatformBase.OnLoggedIn() : SNSPlatform (" + snsType + "), LoginUser (" + loginUser.debugInfo + "), SNSUser (" + snsUser.name + ")");
		}
		#endregion

		#region ISNSUserPlatformData
		bool	mIsPreparingAuthValues;
		public bool isPreparingAuthValues
		{
			get { return mIsPreparingAuthValues; }
			set { if (this.CheckUpdateData("", ref mIsPreparingAuthValues, value)) this.UpdateData("isProcessing", isProcessing); }
		}

		public abstract string	GetId(ISNSUserPlatformData platformData);
		public abstract string	GetName(ISNSUserPlatformData platformData);
		public abstract string	GetPictureURL(ISNSUserPlatformData platformData);
		public abstract Texture2D	GetPicture(ISNSUserPlatformData platformData);

		public abstract void FillAuthValues(Dictionary<string, object> authValues);
		public abstract void FillInfoValues(Dictionary<string, string> infoValues);
		#endregion
	}
}
