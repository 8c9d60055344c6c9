//============================================================
public interface IPunObservable
{
    /// <summary>
    /// Gets the PhotonStream to write to or read from, along with the PhotonMessageInfo for that
    /// message.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
