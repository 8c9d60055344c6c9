// Stand-in for Google Play services' Com.Google.Android.Gms.Common.Api.PendingResult, as the
// Play Games plugin wraps the Java class: the result of a call to the services, still to come.
// There is no Java VM in this player, so no call makes one.
namespace Com.Google.Android.Gms.Common.Api
{
	public class PendingResult<R> where R : Result
	{
	}
}
