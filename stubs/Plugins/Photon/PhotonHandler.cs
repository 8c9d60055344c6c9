// Stand-in for Photon Unity Networking's PhotonHandler: the component that services PUN's own
// connection. That connection is never opened in this player (PhotonNetwork), so the handler
// runs no fallback thread that keeps it alive in the background.
public static class PhotonHandler
{
	/// <summary>Stops the thread that keeps PUN's connection alive in the background: there is none.</summary>
	public static void StopFallbackSendAckThread()
	{
	}
}
