// Stand-in for Google Play services' Com.Google.Android.Gms.Common.Api.Status, as the Play Games
// plugin wraps the Java class: how a call to the services ended, which Result.getStatus gives.
namespace Com.Google.Android.Gms.Common.Api
{
	public class Status
	{
	}
}
