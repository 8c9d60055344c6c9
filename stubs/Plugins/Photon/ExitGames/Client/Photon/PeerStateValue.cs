// Stand-in for Photon's ExitGames.Client.Photon.PeerStateValue: where a PhotonPeer's connection
// stands.
namespace ExitGames.Client.Photon
{
	public enum PeerStateValue
	{
		Disconnected,
		Connecting,
		Connected,
		Disconnecting,
	}
}
