// Stand-in for Google Play services' Com.Google.Android.Gms.Common.Api.GoogleApiClient, as the
// Play Games plugin wraps the Java class: the connection to the services that calls go through.
// There is no Java VM in this player, so it is only a handle.
namespace Com.Google.Android.Gms.Common.Api
{
	public class GoogleApiClient
	{
	}
}
