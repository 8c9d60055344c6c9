// Stand-in for Unity's UnityEngine.SocialPlatforms.ILocalUser: the user signed in on this device
// to a social platform.
namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser : IUserProfile
	{
	}
}
