// Stand-in for Google Analytics' EventHitBuilder: one event hit (category, action, label, value)
// for GoogleAnalyticsV4.LogEvent, built by chained setters.
public class EventHitBuilder
{
	private string mEventCategory = string.Empty;
	private string mEventAction = string.Empty;
	private string mEventLabel = string.Empty;
	private long mEventValue;

	public EventHitBuilder SetEventCategory(string eventCategory)
	{
		mEventCategory = eventCategory;
		return this;
	}

	public EventHitBuilder SetEventAction(string eventAction)
	{
		mEventAction = eventAction;
		return this;
	}

	public EventHitBuilder SetEventLabel(string eventLabel)
	{
		mEventLabel = eventLabel;
		return this;
	}

	public EventHitBuilder SetEventValue(long eventValue)
	{
		mEventValue = eventValue;
		return this;
	}

	public override string ToString()
	{
		return string.Format("Event ({0} / {1} / {2} / {3})", mEventCategory, mEventAction, mEventLabel, mEventValue);
	}
}
