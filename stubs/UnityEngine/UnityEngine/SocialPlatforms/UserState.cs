// Stand-in for Unity's UnityEngine.SocialPlatforms.UserState: whether a user of a social
// platform is on line.
namespace UnityEngine.SocialPlatforms
{
	public enum UserState
	{
		Offline = 3,
	}
}
