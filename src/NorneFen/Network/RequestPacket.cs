/*
 * Tracks one outgoing request: its handler, request data, send time, linked responses, status
 * flags and callbacks. ResponsePacket.request calls _AddResponse and _RemoveResponse to keep the
 * list in step. Clear resets all of this and returns the request data to ObjectPoolManager.
 * InvokeDelegates builds a response from the handler to deliver a locally given error code and
 * string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.Network
{
public class RequestPacket : PacketBase
{
    public float sendTime { get; set; }
    /// <summary>
    /// Seconds since sending, in unscaled time; zero means not sent yet. For example, a request
    /// sent at 10.0 and read at 12.5 gives 2.5.
    /// </summary>
    public float waitingTime { get { return sendTime == 0 ? 0.0f : Time.unscaledTime - sendTime; } }

    public PacketHandler handler;
    public RequestPacketData packetData;

    private List<ResponsePacket> responses = new List<ResponsePacket>();

    public bool isResponsed = false;
    public bool isWaiting = false;
    public bool isResend = false;

    public EventDelegates2<RequestPacket, ResponsePacket> delegates = new EventDelegates2<RequestPacket, ResponsePacket>();

    public RequestPacket() : base() { }

    public Action<RequestPacket, ResponsePacket>[] onResponses
    {
        get
        {
            // Copies the callbacks into a new array, so callers can pass them on without holding
            // the live delegate list.
            var result = new Action<RequestPacket, ResponsePacket>[this.delegates.delegates.Count];
            for (int i = 0; i < this.delegates.delegates.Count; i++)
                result[i] = this.delegates.delegates[i];
            return result;
        }
    }

    public void _AddResponse(ResponsePacket response)
    {
        responses.Add(response);
        // Set on the first linked response and not reset by _RemoveResponse; only Clear resets it.
        isResponsed = true;
    }

    public void _RemoveResponse(ResponsePacket response)
    {
        responses.Remove(response);
    }

    public void Clear()
    {
        if (packetData != null)
        {
            packetData.Clear();
            ObjectPoolManager.Return(packetData);
        }

        handler = null;
        packetData = null;
        isResponsed = false;
        isWaiting = false;
        isResend = false;
        sendTime = 0;

        responses.Clear();
        delegates.Clear();

        ClearRawPacket();
    }


    public virtual void InvokeDelegates(ClientApi api, NetworkErrorCode errorCode, string errorString)
    {
        var response = handler.NewResponse(packetOp);
        response.packetId = packetId;
        response.errorCode = errorCode;
        response.errorString = errorString;

        // When api is set, the response goes through its OnReceive; otherwise only the request's
        // callbacks run.
        if (api)
            api.OnReceive(response);
        else
            delegates.Invoke(this, response);
    }
}
}
