// Stand-in for Google Play Games' GooglePlayGames.PlayGamesPlatform: the Play Games services as
// Unity's social platform. Sign-in is not part of this player: every sign-in answers that the
// player is not signed in, and what needs a signed-in player (friends, tokens, ids) answers
// empty.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform sInstance;

		private readonly PlayGamesClientConfiguration mConfiguration;
		private readonly PlayGamesLocalUser mLocalUser = new PlayGamesLocalUser();

		private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			mConfiguration = configuration;
		}

		/// <summary>Whether the platform writes what it does to the log.</summary>
		public static bool DebugLogEnabled { get; set; }

		/// <summary>The platform made by InitializeInstance or Activate; null before either.</summary>
		public static PlayGamesPlatform Instance
		{
			get { return sInstance; }
		}

		/// <summary>Makes the platform with the configuration; a second call keeps the first.</summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (sInstance != null)
			{
				Log("InitializeInstance() : already initialized, configuration ignored");
				return;
			}

			sInstance = new PlayGamesPlatform(configuration);
			Log("InitializeInstance() : " + configuration);
		}

		/// <summary>Makes the platform Unity's active social platform (Social.Active).</summary>
		public static PlayGamesPlatform Activate()
		{
			if (sInstance == null)
				InitializeInstance(new PlayGamesClientConfiguration.Builder().Build());

			Social.Active = sInstance;
			Log("Activate()");
			return sInstance;
		}

		#region ISocialPlatform
		public ILocalUser localUser
		{
			get { return mLocalUser; }
		}

		/// <summary>Answers at once with no profiles: looking up players needs a signed-in player.</summary>
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			Log("LoadUsers() : not signed in");
			if (callback != null)
				callback(new IUserProfile[0]);
		}
		#endregion

		/// <summary>Signs the player in; the callback gets false at once, as no sign-in service answers.</summary>
		public void Authenticate(Action<bool> callback, bool silent)
		{
			Log("Authenticate(silent " + silent + ") : not signed in");
			if (callback != null)
				callback(false);
		}

		public bool IsAuthenticated()
		{
			return false;
		}

		public void SignOut()
		{
			Log("SignOut()");
		}

		/// <summary>The signed-in player's id: empty, as none is signed in.</summary>
		public string GetUserId()
		{
			return string.Empty;
		}

		/// <summary>Loads the player's friends; the callback gets false at once.</summary>
		public void LoadFriends(ILocalUser user, Action<bool> callback)
		{
			Log("LoadFriends() : not signed in");
			if (callback != null)
				callback(false);
		}

		/// <summary>The friends loaded by LoadFriends: none.</summary>
		public IUserProfile[] GetFriends()
		{
			return new IUserProfile[0];
		}

		/// <summary>The callback gets SignInRequired and no code at once.</summary>
		public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
		{
			Log("GetServerAuthCode() : not signed in");
			if (callback != null)
				callback(CommonStatusCodes.SignInRequired, null);
		}

		/// <summary>The callback gets no token at once.</summary>
		public void GetIdToken(Action<string> idTokenCallback)
		{
			Log("GetIdToken() : not signed in");
			if (idTokenCallback != null)
				idTokenCallback(null);
		}

		private static void Log(string message)
		{
			if (DebugLogEnabled)
				Debug.Log("PlayGamesPlatform." + message);
		}
	}
}
