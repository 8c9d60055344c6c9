// Stand-in for Photon's ExitGames.Client.Photon.ConnectionProtocol: the transport a PhotonPeer
// connects with.
namespace ExitGames.Client.Photon
{
	public enum ConnectionProtocol
	{
		Tcp,
		WebSocket,
		WebSocketSecure,
	}
}
