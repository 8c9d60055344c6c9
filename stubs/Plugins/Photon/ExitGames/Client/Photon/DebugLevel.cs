// Stand-in for Photon's ExitGames.Client.Photon.DebugLevel: how serious a line is that a peer
// hands to IPhotonPeerListener.DebugReturn.
namespace ExitGames.Client.Photon
{
	public enum DebugLevel
	{
		ERROR,
		WARNING,
		INFO,
		ALL,
	}
}
