/*
 * Timer-setting data container with observable build flags and build time, a settable isBuilding,
 * and a Build method that returns bool.
 */
namespace NorneFen.GDK
{
	public interface IBuildable : ITimerSetter, IDataContainer
	{
		[DataObservable]
		bool isBuildable { get; }
		
		[DataObservable]
		float buildTime { get; }
		
		[DataObservable]
		bool isBuilding { get; set; }

		bool Build();
	}
}
