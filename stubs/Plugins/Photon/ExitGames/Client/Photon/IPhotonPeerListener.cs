// Stand-in for Photon's ExitGames.Client.Photon.IPhotonPeerListener: what a PhotonPeer reports
// to, from inside its Service calls: log lines, events, operation replies and status changes.
namespace ExitGames.Client.Photon
{
	public interface IPhotonPeerListener
	{
		void DebugReturn(DebugLevel level, string message);

		void OnEvent(EventData eventData);

		void OnOperationResponse(OperationResponse operationResponse);

		void OnStatusChanged(StatusCode statusCode);
	}
}
