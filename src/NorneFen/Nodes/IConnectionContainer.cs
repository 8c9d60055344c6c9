/*
 * Holds a Connection and its start and end NodeSide, and is notified when the connection changes.
 */
namespace NorneFen.Nodes
{
	public interface IConnectionContainer
	{
		Connection connection { get; }
		
		NodeSide connectionStartSide { get; }
		NodeSide connectionEndSide { get; }
		
		void OnChangeConnection();
	}
}
