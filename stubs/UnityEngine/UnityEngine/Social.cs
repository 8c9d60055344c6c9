// Stand-in for Unity's UnityEngine.Social: the way to the active social platform. Until an SDK
// makes its platform the active one, it is the Local platform of a device without one.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform sActive;

		public static ISocialPlatform Active
		{
			get
			{
				if (sActive == null)
					sActive = new Local();
				return sActive;
			}
			set { sActive = value; }
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			Active.LoadUsers(userIDs, callback);
		}
	}
}
