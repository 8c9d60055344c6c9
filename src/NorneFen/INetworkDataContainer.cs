/*
 * Declares a data container synced over the network. It exposes a LoginUser, a status and a debug
 * string. It gets paired pre and post hooks around each RequestPacket sent and each ResponsePacket
 * received, along with hooks for delete requests and saves, and it starts its own saves and loads.
 */
using System;
using NorneFen.Network;

namespace NorneFen
{
    //============================================================
    public interface INetworkDataContainer : IDataContainer
    {
        LoginUser loginUser { get; }
        bool ignoreNetworkSave { get; }
        bool isDestroyedNetworkDataContainer { get; }
        NetworkDataStatus networkDataStatus { get; }
        bool isLoadingLinkedNetworkData { get; }
        string debugInfo { get; }

        void OnPreSend(RequestPacket request);
		void OnPostSend(RequestPacket request);
		void OnPreReceive(ResponsePacket response);
		void OnPostReceive(ResponsePacket response);
        void OnRequestDeleteNetworkData(RequestPacket request);
        void OnReceiveDeleteNetworkData(ResponsePacket response);
        void OnSavedNetworkData(ResponsePacket response);
        bool SaveNetworkData(bool force);
        /// <summary>
        /// Thanks to params, callers can pass any number of response callbacks, including none,
        /// which arrives as an empty array. Each callback takes a request and its response.
        /// </summary>
        bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses);
    }
}
