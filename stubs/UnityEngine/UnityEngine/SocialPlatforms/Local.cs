// Stand-in for Unity's UnityEngine.SocialPlatforms.Local: the social platform that Social uses
// where the device has none. It has one local user, who is not signed in, and knows no other
// users.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	public class Local : ISocialPlatform
	{
		readonly LocalUser mLocalUser = new LocalUser();

		public ILocalUser localUser
		{
			get { return mLocalUser; }
		}

		/// <summary>Answers at once with the profiles of the ids it knows: only the local user's.</summary>
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			List<IUserProfile> profiles = new List<IUserProfile>();
			foreach (string id in userIDs)
			{
				if (id == mLocalUser.id)
					profiles.Add(mLocalUser);
			}
			if (callback != null)
				callback(profiles.ToArray());
		}

		class LocalUser : ILocalUser
		{
			public string userName { get { return string.Empty; } }

			public string id { get { return "0"; } }

			public bool isFriend { get { return false; } }

			public UserState state { get { return UserState.Offline; } }

			public Texture2D image { get { return null; } }
		}
	}
}
