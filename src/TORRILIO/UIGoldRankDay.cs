/*
 * A weekday marker that hides itself when its weekday is not a gold-rank day for its rank type,
 * and otherwise lights the today object only when Clock.Now falls on that weekday.
 */
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
public class UIGoldRankDay : MonoBehaviour
{
	public GoldRankType goldRankType;
	public System.DayOfWeek weekDay;
	public GameObject today;

	protected virtual void Start()
	{
		// Without a manager, the marker is left as it is.
		if (!ManagerBase<GoldRankManager>.instance)
			return;
		
		if (!ManagerBase<GoldRankManager>.instance.IsGoldRankDay(goldRankType, weekDay))
		{
			gameObject.SetActive(false);
			return;
		}

		if (today)
		{ 
			today.SetActive(Clock.Now.Date.DayOfWeek == weekDay);
		}
	}
}
}
