/*
 * Exposes loaded and failed flags and a LoadData trigger.
 */
namespace NorneFen.Network
{
	public interface INetworkDataLoader
	{
        bool isLoaded { get; }
        bool isFailed { get; }
		
		void LoadData();
	}
}
