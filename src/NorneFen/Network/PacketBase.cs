/*
 * Holds the header fields shared by request and response packets: id, type, op, time, raw packet
 * data and optional P2P information. The isP2P setter creates or drops the Packet_P2PInfo as
 * needed. GetRawPacketJsonString renders the raw data as JSON. ClearRawPacket resets the header
 * and hands the raw data to ObjectPoolManager.
 */
using System;

namespace NorneFen.Network
{
public abstract class PacketBase
{
    public const int MAX_DISPLAY_JSON = 256;

    private int _packetId = 0;

    public int packetId
    {
        get { return this._packetId; }
        set { this._packetId = value; }
    }

    public byte packetType = 0;
    public byte packetOp = 0;
    public DateTime packetTime = DateTime.MinValue;

    public IRawPacketData rawPacketData;
    private Packet_P2PInfo mP2PInfo;

    protected PacketBase() { }

    public Packet_P2PInfo p2pInfo { get { return mP2PInfo; } }
    public bool isP2P
    {
        get { return mP2PInfo != null; }
        set
        {
            // Setting true keeps an existing Packet_P2PInfo rather than replacing it, so a
            // receiverId already set survives.
            if (value)
            {
                if (mP2PInfo == null) mP2PInfo = new Packet_P2PInfo();
            }
            else
            {
                if (mP2PInfo != null) mP2PInfo = null;
            }
        }
    }

    public string GetRawPacketJsonString(bool forLog=false)
    {
        if (rawPacketData == null) return string.Empty;

        var json = rawPacketData.ToJson();

        // Log output is cut to the first 256 characters plus an ellipsis. For example, a
        // 300-character JSON string is logged as 259 characters.
        if (forLog && json.Length > MAX_DISPLAY_JSON)
            json = json.Substring(0, MAX_DISPLAY_JSON) + "...";

        return json;
    }

    public void ClearRawPacket()
    {
        packetId = 0;
        packetOp = 0;
        packetType = 0;
        packetTime = DateTime.MinValue;
        mP2PInfo = null;

        if (rawPacketData != null)
        {
            rawPacketData.ClearPacket();
            // The reference is nulled right after the raw data goes back, so this packet no longer
            // touches it.
            ObjectPoolManager.Return(rawPacketData);
            rawPacketData = null;
        }
    }
}

public class Packet_P2PInfo
{
    public Guid receiverId;
}
}
