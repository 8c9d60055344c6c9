/*
 * Holds one reply: its handler, response data, error code and string, a last-packet flag and
 * receive time, plus a link to its request. Setting request moves this response from the old
 * request's list to the new one. InvokeDelegates and ClearDelegates act on that request's
 * callbacks and do nothing when no request is linked.
 */
namespace NorneFen.Network
{
public class ResponsePacket : PacketBase
{
    public PacketHandler handler;
    public ResponsePacketData packetData;

    private RequestPacket mRequest;
    public RequestPacket request
    {
        get { return this.mRequest; }
        set
        {
            // An early return on the same value keeps the response from being added twice to one
            // request's list.
            if (this.mRequest == value) return;

            if (this.mRequest != null)
                this.mRequest._RemoveResponse(this);

            this.mRequest = value;

            if (this.mRequest != null)
                this.mRequest._AddResponse(this);
        }
    }

    /// <summary>
    /// True only for DISCONNECTED, ERROR_START and TIMEOUT, so codes such as NORECORD do not count
    /// as network errors.
    /// </summary>
    public bool isNetworkError 
    { 
        get
        {
            if (errorCode == NetworkErrorCode.DISCONNECTED
				|| errorCode == NetworkErrorCode.ERROR_START
                || errorCode == NetworkErrorCode.TIMEOUT)
                return true;
            else
                return false;
        }
    }
    public NetworkErrorCode errorCode = NetworkErrorCode.OK;
    public string errorString = string.Empty;

    public bool isLastPacket = true;
    public float receiveTime = 0;

    public ResponsePacket() : base() { }

    public void Clear()
    {
        if (packetData != null)
        {
            packetData.Clear();
            ObjectPoolManager.Return(packetData);
        }

        handler = null;
        packetData = null;
        // Goes through the property, so the response is also removed from its request's list.
        request = null;

        errorCode = NetworkErrorCode.OK;
        errorString = string.Empty;
        isLastPacket = true;
        receiveTime = 0;

        ClearRawPacket();
    }

    public void ClearDelegates()
    {
        if (request != null)
            request.delegates.Clear();
    }

    public void InvokeDelegates()
    {
        if (request != null)
            request.delegates.Invoke(request, this);
    }
}
}
