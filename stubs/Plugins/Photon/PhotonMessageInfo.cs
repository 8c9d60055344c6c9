// Stand-in for Photon Unity Networking's PhotonMessageInfo: who sent a synchronized state and
// when. PUN never serializes a view in this player, so it carries nothing.
public struct PhotonMessageInfo
{
}
