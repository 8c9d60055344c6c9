// Stand-in for Google Play Games' GooglePlayGames.PlayGamesLocalUser: the player on this device
// as PlayGamesPlatform.localUser gives it. Nobody signs in here, so it has no id or name.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	internal class PlayGamesLocalUser : ILocalUser
	{
		public string userName
		{
			get { return string.Empty; }
		}

		public string id
		{
			get { return string.Empty; }
		}

		public bool isFriend
		{
			get { return false; }
		}

		public UserState state
		{
			get { return UserState.Offline; }
		}

		public Texture2D image
		{
			get { return null; }
		}
	}
}
