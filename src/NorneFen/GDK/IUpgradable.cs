/*
 * Timer-setting data container with an observable level, maximum level, upgrade time and state, a
 * time lookup for each level, and an Upgrade method that returns bool.
 */
namespace NorneFen.GDK
{
	public interface IUpgradable : ITimerSetter, IDataContainer
	{
		[DataObservable]
		int upgradeLevel { get; set; }

		[DataObservable]
		int maxUpgradeLevel { get;  }

		[DataObservable]
		float upgradeTime { get; }
		[DataObservable]
		bool isUpgradable { get; }
		[DataObservable]
		bool isUpgrading { get; }

		float GetUpgradeTime(int level);
		bool Upgrade();
	}
}
