/*
 * Day-of-week time period that also carries a reward multiplier.
 */
using NorneFen;

namespace TORRILIO
{
    public class TimePeriod_GoldRank : TimePeriod_DayOfWeek
    {
        [DataObservable] public int rewardScale = 1; // 보상 배율 : n배
    }
}
