/*
 * Runs an ordered chain of login attempts through LoginManager and stops at the first attempt that
 * returns true. Each starter adds itself to a static list in Awake and removes itself in
 * OnDestroy, and topStarter is the first one still in that list. With autoLogin set, the chain
 * starts from Start; otherwise StartLogin must be called. The coroutine first waits out any login
 * already in progress and quits if already logged in, if LoginManager is missing or if the network
 * is down, then afterwards waits until the login finishes or the connection drops.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen.Network;
using NorneFen.SNS;

namespace NorneFen
{
	public class LoginStarter : DataContainer
	{
		[System.Serializable]
		public enum LoginType
		{
			Saved,
			WithSNS,
			Device,
			Selector,
			CustomUserId,
			TemporaryUserId,
			/// <summary>
			/// NewUser is fixed at 100, so Max follows at 101 rather than after TemporaryUserId.
			/// </summary>
			NewUser	= 100,
			Max,
		}

		public static List<LoginStarter>	instances = new List<LoginStarter>();

		public bool autoLogin = true;

		[ SNS ]
		public string snsType = "Test";
		[ AdvancedList("", true) ]
		public List<LoginType> loginOrders = new List<LoginType>() {
			LoginType.Saved, LoginType.WithSNS, LoginType.Device
		};

		public static bool ignoreSelectorUser;

		public static LoginStarter topStarter	{ get { return instances.Count > 0 ? instances[0] : null; } }

		protected virtual void Awake()
		{
			instances.Add(this);
		}

		// Use this for initialization
		protected virtual void Start()
		{
			if (autoLogin)	StartLogin();
		}

		public void StartLogin()
		{
			StartCoroutine("ProcessLogin");
		}

		protected virtual IEnumerator ProcessLogin()
		{
			while (LoginManager.instance && LoginManager.instance.isLoggingIn)	yield return null;

			// A missing LoginManager ends the coroutine here, before any attempt.
			if (!LoginManager.instance || LoginManager.instance.isLoggedIn)	yield break;

			if (!NetworkManager.instance.isConnected)	yield break;

			// Waiting users are logged in before the chain runs, whatever the chain then does.
			if (LoginManager.instance.isWaitingConnection)	LoginManager.instance.LoginWaitingUsers();

			for (int i = 0; i < loginOrders.Count; ++i)
			{
				LoginType	type = loginOrders[i];
				bool		loginResult = false;

				switch (type)
				{
					case LoginType.Saved		: if (LoginManager.instance.HasLastLoginInfo())	loginResult = LoginManager.instance.LoginWithSavedInfo();	break;
					case LoginType.WithSNS		:
						// The coroutine resumes only after the SNS preparation finishes, so
						// GetAuthValues reads prepared values.
						yield return SNSManager.instance.ProcessPrepareAuthValues(snsType);
						loginResult = LoginManager.instance.LoginWithSNS(SNSManager.instance.GetAuthValues(snsType));
						break;
					case LoginType.Device		: loginResult = LoginManager.instance.LoginWithDevice();		break;
					case LoginType.Selector		: loginResult = LoginManager.instance.LoginWithSelector();		break;
					// This entry never succeeds, so the loop always moves on to the next type.
					case LoginType.CustomUserId	: loginResult = false;											break;
					case LoginType.TemporaryUserId	: loginResult = LoginManager.instance.LoginWithTemporaryId();								break;
					case LoginType.NewUser		: loginResult = LoginManager.instance.LoginWithId(Guid.NewGuid());	break;
				}
				// A false result tries the next type; for example, with the default order and no
				// saved info, Saved is skipped and the SNS login is tried.
				if (loginResult)	break;
			}

			// Also reached when every attempt returned false; the coroutine then ends at once
			// unless a login is still in progress.
			while (LoginManager.instance.isLoggingIn)
			{
				if (!NetworkManager.instance.isConnected)	break;
				yield return null;
			}
		}

		protected virtual void OnDestroy()
		{
			instances.Remove(this);
		}
	}
}
