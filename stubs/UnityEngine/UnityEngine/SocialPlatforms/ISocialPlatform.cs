// Stand-in for Unity's UnityEngine.SocialPlatforms.ISocialPlatform: a social platform (Game
// Center, Google Play Games...) as Social reaches it: its local user and the profiles of users.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }

		void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
	}
}
