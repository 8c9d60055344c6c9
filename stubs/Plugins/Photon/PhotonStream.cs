// Stand-in for Photon Unity Networking's PhotonStream: what IPunObservable.OnPhotonSerializeView
// writes an object's state to, or reads it from; IsWriting tells which. PUN never serializes a
// view in this player, so nothing makes one.
public class PhotonStream
{
	public PhotonStream(bool write)
	{
		IsWriting = write;
	}

	public bool IsWriting { get; private set; }
}
