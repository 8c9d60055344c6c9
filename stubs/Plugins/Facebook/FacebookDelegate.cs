// Stand-in for the Facebook SDK's Facebook.Unity.FacebookDelegate: the callback a call to
// Facebook answers.
namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
