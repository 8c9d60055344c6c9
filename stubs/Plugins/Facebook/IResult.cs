// Stand-in for the Facebook SDK's Facebook.Unity.IResult: the answer to a call to Facebook, as
// its callback gets it.
namespace Facebook.Unity
{
	public interface IResult
	{
		/// <summary>Why the call failed; empty when it succeeded.</summary>
		string Error { get; }

		/// <summary>Whether the player cancelled it.</summary>
		bool Cancelled { get; }

		/// <summary>The answer as Facebook sent it.</summary>
		string RawResult { get; }
	}
}
