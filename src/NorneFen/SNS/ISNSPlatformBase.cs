/*
 * Social platform contract covering initialization, login, authentication and user data.
 * Observable flags track each stage, alongside can flags for login, logout, authentication and
 * unauthentication. Authenticate and UnAuthenticate return bool, while Login and Logout return
 * nothing. The Get methods map per-user platform data to an id, a name, a picture URL and a
 * Texture2D, and auth and info values are written into dictionaries supplied by the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen.Network;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.SNS
{
    public interface ISNSPlatformBase : IDataContainer
    {
        [DataObservable]
        string snsType { get; }
        [DataObservable]
        bool isEnabled { get; }

		Type userDataType { get; }

        [DataObservable]
        bool canInvite { get; }

		[DataObservable]
		bool isInitialized { get; set; }
		[DataObservable]
		bool isLoggedIn { get; }

		[DataObservable]
		bool isLoggingIn { get; set; }
		[DataObservable]
		bool isAuthenticating { get; set; }
		[DataObservable]
		bool isAuthenticated { get; set; }
        
		[DataObservable]
		bool isProcessing { get; }
        
		bool loginAfterInitialization { get; }
        
		bool canLogin { get; }
		bool canLogout { get; }
        
		bool canAuthenticate { get; }
		bool canUnauthenticate { get; }

		bool authenticateAfterLogin { get; set; }
        
		List<string> enabledPlatforms { get; }
		List<string> disabledPlatforms { get; }
        
		[DataObservable]
		SNSUser localUser { get; set; }
        
		[DataObservable]
		string localUserName { get; }
		
		[DataObservable]
		Texture2D localUserPicture { get; }
		
		/// <summary>
		/// A settable flag that sits beside ProcessPrepareAuthValues, an IEnumerator that Unity can
		/// run as a coroutine.
		/// </summary>
		bool isPreparingAuthValues { get; set; }
        
        void Initialize();

        void Login();
        void Logout();

        bool Authenticate();
        bool UnAuthenticate();

        void InvokeUserInfo(SNSUser snsUser);
        void InvokeFriendList(SNSUser snsUser);

        void SendInvitation(SNSUser snsUser, SNSUser invitee);

		string GetId (ISNSUserPlatformData platformData);
		string GetName (ISNSUserPlatformData platformData);
		string GetPictureURL (ISNSUserPlatformData platformData);
		Texture2D GetPicture (ISNSUserPlatformData platformData);

		IEnumerator ProcessPrepareAuthValues ();

        /// <summary>
        /// Auth values take object entries, while FillInfoValues below takes string entries.
        /// </summary>
        void FillAuthValues (Dictionary<string, object> authValues);

        void FillInfoValues (Dictionary<string, string> infoValues);

        void OnLoggedIn (LoginUser loginUser, SNSUser snsUser);
    }

	/// <summary>
	/// Lets platform data refer back to its SNSUser.
	/// </summary>
	public interface ISNSUserPlatformData
	{
		SNSUser snsUser { get; set; }
	}
    
}
