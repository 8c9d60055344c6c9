// Stand-in for Photon's ExitGames.Client.Photon.EventData: an event the server pushes to a peer.
// No server answers this player, so a peer never makes one.
namespace ExitGames.Client.Photon
{
	public class EventData
	{
	}
}
