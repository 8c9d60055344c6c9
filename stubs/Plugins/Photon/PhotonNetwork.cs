// Stand-in for Photon Unity Networking's PhotonNetwork: PUN's own connection to the Photon
// cloud. The game connects through its own PhotonPeer instead and never opens this one, so
// there is nothing to close.
public static class PhotonNetwork
{
	/// <summary>Closes PUN's connection, if one is open: never, here.</summary>
	public static void Disconnect()
	{
	}
}
