// Stand-in for Google Analytics' GoogleAnalyticsV4: the component that sends the game's hits
// (sessions, events, purchased items) to Google Analytics. Analytics is not part of this player:
// it sends nothing, and only counts the hits it was given.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	/// <summary>The app version reported with every hit.</summary>
	public string bundleVersion;

	private bool mSessionStarted;
	private string mUserId;
	private int mHitCount;

	public void StartSession()
	{
		mSessionStarted = true;
	}

	public void StopSession()
	{
		mSessionStarted = false;
	}

	/// <summary>The user id reported with the hits from now on.</summary>
	public void SetUserIDOverride(string userID)
	{
		mUserId = userID;
	}

	public void LogEvent(EventHitBuilder builder)
	{
		mHitCount++;
	}

	public void LogItem(ItemHitBuilder builder)
	{
		mHitCount++;
	}

	public override string ToString()
	{
		return string.Format("{0} : version ({1}), session ({2}), user ({3}), hits ({4}) not sent", name, bundleVersion, mSessionStarted, mUserId, mHitCount);
	}
}
