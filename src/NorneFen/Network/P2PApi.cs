/*
 * Base component for peer-to-peer transports: a subclass supplies connections and the raw send,
 * while this class encodes outgoing requests into a pooled raw packet of rawPacketType and reports
 * connects, disconnects and received responses to NetworkManager. Received responses are cleared
 * and returned to the pool once NetworkManager has handled them.
 */
using System;
using System.Text;
using UnityEngine;

namespace NorneFen.Network
{
	public abstract class P2PApi : MonoBehaviour
	{
		protected static StringBuilder sb = new StringBuilder();
		public abstract string p2pType { get; }
		public virtual Type rawPacketType { get { return typeof(RawPacketBSON); } }
		
		public abstract void Connect(Guid userId);
		public abstract void Disconnect(Guid userId);
		public abstract void OnUpdateUserData(string type, object ovrId, Guid userId, bool isAdd);
		public abstract bool IsConnected(Guid userId);
		protected abstract void _SendRequest(Guid userId, RequestPacket request);

		protected virtual void OnConnected(Guid userId, string error)
		{
			ManagerBase<NetworkManager>.instance.OnConnectedP2P(userId, error);
		}

		protected virtual void OnDisconnected(Guid userId, string error)
		{
			ManagerBase<NetworkManager>.instance.OnDisconnectedP2P(userId, error);
		}

		/// <summary>
		/// With no raw packet type nothing is attached and SendRequest skips encoding. A leftover
		/// raw packet is logged and cleared before a new pooled one, pointing back to its packet,
		/// replaces it.
		/// </summary>
		public virtual void SetupRawPacketData(PacketBase packet)
		{
			if (rawPacketType == null)
				return;

			if (packet.rawPacketData != null)
			{
				LogMon.LogError("P2PApi.SetupRawPacketData() error : Packet (" + ManagerBase<NetworkManager>.instance.GetRequestType(packet.packetType, packet.packetOp).Name + "), rawPacketData is not null !!!");
				packet.ClearRawPacket();
			}

			packet.rawPacketData = ObjectPoolManager.New(rawPacketType, int.MaxValue) as IRawPacketData;
			packet.rawPacketData.packet = packet;
		}

		/// <summary>
		/// Encodes in a fixed order, the packet data first and then each data container, each
		/// between its OnPreSend and OnPostSend; the subclass sends only after that.
		/// </summary>
		public void SendRequest(Guid userId, RequestPacket request)
		{
			INetworkDataContainer[] containers = request.packetData.dataContainers;
			SetupRawPacketData(request);
			if (request.rawPacketData != null)
			{
				request.packetData.OnPreSend(request);
				request.rawPacketData.UpdatePacket(request.packetData, null);
				request.packetData.OnPostSend(request);

				for (int i = 0; i < containers.Length; ++i)
				{
					containers[i].OnPreSend(request);
					// The container's status records what it saves before its save flags are read
					// on the next line to choose what is written.
					containers[i].networkDataStatus.SetSavingNetworkData(containers[i]);
					request.rawPacketData.UpdatePacket(containers[i], containers[i].networkDataStatus.networkSaveFlags);
					containers[i].OnPostSend(request);
				}
			}
			
			if (ManagerBase<NetworkManager>.instance.debug)
			{
				sb.Length = 0;
				sb.Append("<color=#0000ff>NetworkManager.SendPacket</color>\n");
				sb.Append(request.packetData.ToJson(true));
			}
			
			_SendRequest(userId, request);
		}

		public ResponsePacket NewResponsePacket(byte responsePacketType, byte packetOp, RequestPacket request)
		{
			ResponsePacket response = ManagerBase<NetworkManager>.instance.NewResponsePacket(responsePacketType, packetOp, request);
			if (response == null)
				return null;

			SetupRawPacketData(response);
			return response;
		}
		
		/// <summary>
		/// The response is cleared and pooled before this returns, so callers must not keep it.
		/// </summary>
		public bool OnReceive(Guid userId, ResponsePacket response)
		{
			response.errorString = response.packetData.Error;
			bool ret = ManagerBase<NetworkManager>.instance.OnReceiveP2P(userId, response);
			response.Clear();
			ObjectPoolManager.Return(response);

			return ret;
		}
	}
}
