// Stand-in for Photon's ExitGames.Client.Photon.StatusCode: the changes of a peer's connection
// that IPhotonPeerListener.OnStatusChanged reports.
namespace ExitGames.Client.Photon
{
	public enum StatusCode
	{
		/// <summary>The connection is up.</summary>
		Connect,
		/// <summary>The connection is closed, or could not be opened.</summary>
		Disconnect,
		EncryptionEstablished,
		EncryptionFailedToEstablish,
	}
}
