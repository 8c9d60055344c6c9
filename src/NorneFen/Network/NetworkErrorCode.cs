/*
 * ERROR_START and ERROR_END mark the range 100 to 999. CONNECTION equals ERROR_START and NOAPI
 * equals UNAUTHENTICATED, so each pair is a single value.
 */
namespace NorneFen.Network
{
	public enum NetworkErrorCode
	{
		OK = 0,
		DISCONNECTED = 10,
		NORECORD = 20,
		ERROR_START = 100,
		CONNECTION = 100,
		TIMEOUT = 101,
		NOAPI = 102,
		UNAUTHENTICATED = 102,
		NORESPONSE = 110,
		PARSING = 111,
		HANDLER = 112,
		FAILED = 900,
		SERVER = 910,
		UNKNOWN = 911,
		TEST = 990,
		ERROR_END = 999,
		Max = 1000,
	}
}
