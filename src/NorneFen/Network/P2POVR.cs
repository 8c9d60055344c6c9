/*
 * A P2P transport named OVR that uses BSON raw packets; its connect, disconnect, send and
 * user-data methods have empty bodies and IsConnected returns false.
 */
using UnityEngine;
using System;

namespace NorneFen.Network
{
	public class P2POVR : P2PApi
	{
		public override string p2pType { get { return "OVR"; } }
		public override Type rawPacketType { get { return typeof(RawPacketBSON); } }

		public override void Connect(Guid userId)
		{
		}

		public override void Disconnect(Guid userId)
		{
		}

		protected override void _SendRequest(Guid userId, RequestPacket request)
		{
		}

		public override void OnUpdateUserData(string type, object p2pId, Guid userId, bool isAdd)
		{
		}

		public override bool IsConnected(Guid userId)
		{
			return false;
		}
	}
}
