// Stand-in for Google Play Games' GooglePlayGames.Native.PInvoke.PlatformConfiguration: the
// native client's settings for one platform. There is no native client in this player.
namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration
	{
	}
}
