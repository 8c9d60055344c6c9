/*
 * Holds packet data for notices, peer-to-peer data, rooms and SNS info updates. The notice types
 * only hold fields and reset them in Clear, and they carry no packet tags. The other requests
 * share one pattern: a static Send gets a packet of its own type from NetworkManager, fills it and
 * sends it (the P2P request goes through SendRequestP2P). NewDummyResponse fills the paired
 * response from the request's own fields. The room responses do their work in OnPostReceive: after
 * checking errorString, they find the room through RoomManager and join, remove, set the owner or
 * relay data for the member named in the response.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.Network {
    #region Notice
	//Notice Content 요청 패킷.
	public class NoticeContentRequest : RequestPacketData {
		/// <summary>
		/// The notice classes have neither PacketData nor PacketDataMember attributes, unlike every
		/// other packet here. Each one only resets its fields in Clear.
		/// </summary>
		public string NoticeId;		//Notice ID

		public override void Clear() {
			base.Clear();
			NoticeId = string.Empty;
		}
	}
	//Notice 리스트 요청
	public class NoticeListRequest : RequestPacketData {
		/// <summary>
		/// Reset to 0 by Clear, together with Count.
		/// </summary>
		public int NoticeSeq;
		public int Count;	//가져오고 싶은 갯수.

		public override void Clear() {
			base.Clear();
			NoticeSeq = 0;
			Count = 0;
		}
	}
	//Notice 신규 카운트 요청 패킷.
	public class NoticeNewCountRequest : RequestPacketData {
		/// <summary>
		/// Clear sets this to DateTime.MinValue, the earliest value a DateTime can hold.
		/// </summary>
		public DateTime BaseTime;

		public override void Clear() {
			base.Clear();
			BaseTime = DateTime.MinValue;
		}
	}

	//Notice content Result Packet.
	public class NoticeContentResponse : ResponsePacketData {
		public string Id;
		public string Content;

		public override void Clear() {
			base.Clear();
			Id = string.Empty;
			Content = string.Empty;
		}
	}
	//Notice List Response
	public class NoticeListResponse : ResponsePacketData {
		public List<NoticeItem> List = new List<NoticeItem>();
		/// <summary>
		/// Each entry carries a Seq, an Id, a Time and a Subject.
		/// </summary>
		public class NoticeItem {
			public int Seq;
			public string Id;	//Notice Content조회 시 사용.
			public DateTime Time;
			public string Subject;			
		}

		public override void Clear() {
			base.Clear();
			List = null;
		}
	}
	//Notice 신규 카운트 응답 패킷.
	public class NoticeNewCountResponse : ResponsePacketData {
		public int Count;

		public override void Clear() {
			base.Clear();
			Count = 0;
		}
	}
	#endregion Notice

	#region P2P
	/// <summary>
	/// Tagged with the P2P type and the Data op.
	/// </summary>
	[PacketData("P2P", (byte)BasePacketType.P2P, (byte)BasePacketOp.Data)]
	public class P2PRequest : RequestPacketData {
		[PacketDataMember(1)]
		public Guid SenderId;

		[PacketDataMember(2)]
		public Guid ReceiverId;

        [PacketDataMember(3)]
        public int DataType;

        [PacketDataMember(4)]
        public byte[] Data;
		
		/// <summary>
		/// P2PRequest is the only request here that overrides needAuthentication, and it returns
		/// false.
		/// </summary>
		public override bool needAuthentication {
			get { return false; }
		}

        public override void Clear() {
            base.Clear();

            SenderId = Guid.Empty;
            ReceiverId = Guid.Empty;
            DataType = 0;
            Data = null;
        }

        /// <summary>
        /// Has no owner or userId check. The receiver id is set in two places: on the packet's
        /// p2pInfo and in the payload. The packet is also flagged isP2P, then handed to
        /// SendRequestP2P with that receiver id instead of to SendRequest. P2PRequest has no
        /// NewDummyResponse override.
        /// </summary>
        public static void Send(Guid senderId, Guid receiverId, int dataType, byte[] data, params Action<RequestPacket, ResponsePacket>[] onResponse) {
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(P2PRequest), onResponse);
			var packetData = requestPacket.packetData as P2PRequest;
			requestPacket.isP2P = true;
			requestPacket.p2pInfo.receiverId = receiverId;
			packetData.SenderId = senderId;
			packetData.ReceiverId = receiverId;
			packetData.DataType = dataType;
			packetData.Data = data;
			NetworkManager.instance.SendRequestP2P(receiverId, requestPacket);
        }
	}
	#endregion P2P
}

namespace NorneFen.Network {
	#region Room
	/// <summary>
	/// The request and the response use the same name, "Room_Join", and the same type/op pair.
	/// </summary>
	[PacketData("Room_Join", (byte)BasePacketType.Room, (byte)BasePacketOp.Join)]
	public class JoinRoomRequest : RequestPacketData {
		/// <summary>
		/// Has no PacketDataMember tag. Send fills it and NewDummyResponse copies it.
		/// </summary>
		public Guid RoomTemplateId;

		/// <summary>
		/// Room packets number their members with RoomNetworkData values cast to byte. The same
		/// value stands for the same meaning in a request and its response, so RoomInstanceId and
		/// MemberInstanceId line up across the pair.
		/// </summary>
		[PacketDataMember((byte)RoomNetworkData.RoomInstanceId)]
        public Guid RoomInstanceId;

		[PacketDataMember((byte)RoomNetworkData.MemberType)]
		public string MemberTemplateType;

		/// <summary>
		/// Untagged here, while the response tags MemberTemplateId with
		/// RoomNetworkData.MemberTemplateId.
		/// </summary>
		public Guid MemberTemplateId;
		
		[PacketDataMember((byte)RoomNetworkData.MemberInstanceId)]
		public Guid MemberInstanceId;

		public override void Clear() {
			base.Clear();

			RoomTemplateId = Guid.Empty;
			RoomInstanceId = Guid.Empty;
			MemberTemplateType = string.Empty;
			MemberTemplateId = Guid.Empty;
			MemberInstanceId = Guid.Empty;
		}

		/// <summary>
		/// Takes the room's template and instance ids, and the member's network branch name,
		/// template id and instance id. There is no empty-id check before sending.
		/// </summary>
		public static void Send(NorneFen.GDK.RoomBase room, ITemplateInstanceBase templateInstance, params Action<RequestPacket, ResponsePacket>[] onResponse) {
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(JoinRoomRequest), onResponse);
			var packetData = requestPacket.packetData as JoinRoomRequest;
			packetData.RoomTemplateId = room.templateId;
			packetData.RoomInstanceId = room.instanceId;
			packetData.MemberTemplateType = templateInstance.GetNetworkBranchName();
			packetData.MemberTemplateId = templateInstance.templateId;
			packetData.MemberInstanceId = templateInstance.instanceId;
			NetworkManager.instance.SendRequest(requestPacket);
        }

		/// <summary>
		/// Always answers Success, echoes the five ids and stamps JoinTime with Clock.UtcNow.
		/// </summary>
		public override ResponsePacket NewDummyResponse() {
			var responsePacket = base.NewDummyResponse();
			var packetData = responsePacket.packetData as JoinRoomResponse;

			packetData.Result = RoomRequestResult.Success;
            packetData.RoomTemplateId = RoomTemplateId;
            packetData.RoomInstanceId = RoomInstanceId;
			packetData.MemberTemplateType = MemberTemplateType;
            packetData.MemberTemplateId = MemberTemplateId;
            packetData.MemberInstanceId = MemberInstanceId;
            packetData.JoinTime = Clock.UtcNow;
			return responsePacket;
		}
	}

	[PacketData("Room_Join", (byte)BasePacketType.Room, (byte)BasePacketOp.Join)]
	public class JoinRoomResponse : ResponsePacketData {
        [PacketDataMember((byte)RoomNetworkData.Result)]
        public RoomRequestResult Result;

		[PacketDataMember((byte)RoomNetworkData.RoomTemplateId)]
        public Guid RoomTemplateId;

        [PacketDataMember((byte)RoomNetworkData.RoomInstanceId)]
        public Guid RoomInstanceId;

        [PacketDataMember((byte)RoomNetworkData.MemberType)]
        public string MemberTemplateType;

		[PacketDataMember((byte)RoomNetworkData.MemberTemplateId)]
        public Guid MemberTemplateId;

        [PacketDataMember((byte)RoomNetworkData.MemberInstanceId)]
        public Guid MemberInstanceId;

        [PacketDataMember((byte)RoomNetworkData.JoinTime)]
        public DateTime JoinTime;

        /// <summary>
        /// Result goes back to RoomRequestResult.Success, so a cleared response reads as a success
        /// until it is filled.
        /// </summary>
        public override void Clear() {
            base.Clear();

            Result = RoomRequestResult.Success;
            RoomTemplateId = Guid.Empty;
            RoomInstanceId = Guid.Empty;
            MemberTemplateType = string.Empty;
            MemberTemplateId = Guid.Empty;
            MemberInstanceId = Guid.Empty;
            JoinTime = DateTime.MinValue;
        }

		/// <summary>
		/// A non-empty errorString logs and stops processing. A result other than Success does
		/// nothing and logs nothing. On Success, each lookup that fails (the room by instance id,
		/// then the member as an IRoomMember) logs an error and returns before _JoinMember is
		/// called.
		/// </summary>
		public override void OnPostReceive(ResponsePacket response) {
			base.OnPostReceive(response);

            if (!string.IsNullOrEmpty(response.errorString)) {
                LogMon.LogError($"JoinRoomResponse OnPostReceive Error : {response.errorString}, Code : {response.errorCode}");
                return;
            }

			if (Result == RoomRequestResult.Success) {
				var room = GDK.RoomManager.instance.GetInstance(RoomInstanceId);
                if (room == null) {
                    LogMon.LogError($"JoinRoomResponse.OnPostReceive() error : can't find room instance({RoomInstanceId})");
                    return;
                }
                // Gets the member or creates it from the type, instance id and template id. The
                // "as" cast gives null when the instance is not an IRoomMember.
                var member = TemplateInstanceExtension.GetOrCreateTemplateInstance(MemberTemplateType, MemberInstanceId, MemberTemplateId) as GDK.IRoomMember;
                if (member == null) {
                    LogMon.LogError($"JoinRoomResponse.OnPostReceive() error : can't get member type({MemberTemplateType}), instance({MemberInstanceId}), template({MemberTemplateId}) in room({room.debugInfo})");
                    return;
                }

                if (!room._JoinMember(member)) {
                    LogMon.LogError($"JoinRoomResponse.OnPostReceive() error : Room({room.debugInfo})._JoinMember({member.debugInfo}) failed !!!");
                    return;
                }
			}
		}
	}

	/// <summary>
	/// Tagged with the Room type and the Leave op. LeaveRoomResponse uses the same pair.
	/// </summary>
	[PacketData("Room_Leave", (byte)BasePacketType.Room, (byte)BasePacketOp.Leave)]
	public class LeaveRoomRequest : RequestPacketData {
		public Guid RoomTemplateId;

		[PacketDataMember((byte)RoomNetworkData.RoomInstanceId)]
        public Guid RoomInstanceId;

		[PacketDataMember((byte)RoomNetworkData.MemberType)]
		public string MemberTemplateType;

		public Guid MemberTemplateId;

		[PacketDataMember((byte)RoomNetworkData.MemberInstanceId)]
		public Guid MemberInstanceId;

		public override void Clear() {
			base.Clear();

			RoomTemplateId = Guid.Empty;
			RoomInstanceId = Guid.Empty;
			MemberTemplateType = string.Empty;
			MemberTemplateId = Guid.Empty;
			MemberInstanceId = Guid.Empty;
		}

		public static void Send(NorneFen.GDK.RoomBase room, ITemplateInstanceBase templateInstance, params Action<RequestPacket, ResponsePacket>[] onResponse) {
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(LeaveRoomRequest), onResponse);
			var packetData = requestPacket.packetData as LeaveRoomRequest;
			packetData.RoomTemplateId = room.templateId;
			packetData.RoomInstanceId = room.instanceId;
			packetData.MemberTemplateType = templateInstance.GetNetworkBranchName();
			packetData.MemberTemplateId = templateInstance.templateId;
			packetData.MemberInstanceId = templateInstance.instanceId;
			NetworkManager.instance.SendRequest(requestPacket);
        }

		/// <summary>
		/// Answers Success and echoes the five ids. It sets no join time.
		/// </summary>
		public override ResponsePacket NewDummyResponse() {
			var responsePacket = base.NewDummyResponse();
			var packetData = responsePacket.packetData as LeaveRoomResponse;

            packetData.Result = RoomRequestResult.Success;
            packetData.RoomTemplateId = RoomTemplateId;
            packetData.RoomInstanceId = RoomInstanceId;
            packetData.MemberTemplateType = MemberTemplateType;
            packetData.MemberTemplateId = MemberTemplateId;
            packetData.MemberInstanceId = MemberInstanceId;
			return responsePacket;
		}		
	}

	[PacketData("Room_Leave", (byte)BasePacketType.Room, (byte)BasePacketOp.Leave)]
	public class LeaveRoomResponse : ResponsePacketData {
        [PacketDataMember((byte)RoomNetworkData.Result)]
        public RoomRequestResult Result;

		[PacketDataMember((byte)RoomNetworkData.RoomTemplateId)]
        public Guid RoomTemplateId;

        [PacketDataMember((byte)RoomNetworkData.RoomInstanceId)]
        public Guid RoomInstanceId;

        [PacketDataMember((byte)RoomNetworkData.MemberType)]
        public string MemberTemplateType;

		[PacketDataMember((byte)RoomNetworkData.MemberTemplateId)]
        public Guid MemberTemplateId;

        [PacketDataMember((byte)RoomNetworkData.MemberInstanceId)]
        public Guid MemberInstanceId;

        public override void Clear() {
            base.Clear();

            Result = RoomRequestResult.Success;
            RoomTemplateId = Guid.Empty;
            RoomInstanceId = Guid.Empty;
            MemberTemplateType = string.Empty;
            MemberTemplateId = Guid.Empty;
            MemberInstanceId = Guid.Empty;
        }

		/// <summary>
		/// Follows the same steps as JoinRoomResponse.OnPostReceive but calls _LeaveMember. A
		/// missing room, a missing member or a failed leave is logged as a warning, not an error.
		/// </summary>
		public override void OnPostReceive(ResponsePacket response) {
			base.OnPostReceive(response);

            if (!string.IsNullOrEmpty(response.errorString)) {
                LogMon.LogError($"LeaveRoomResponse OnPostReceive Error : {response.errorString}, Code : {response.errorCode}");
                return;
            }

			if (Result == RoomRequestResult.Success) {
				var room = GDK.RoomManager.instance.GetInstance(RoomInstanceId);
                if (room == null) {
                    LogMon.LogWarning($"LeaveRoomResponse.OnPostReceive() warning : can't find room instance({RoomInstanceId})");
                    return;
                }
                var member = TemplateInstanceExtension.GetOrCreateTemplateInstance(MemberTemplateType, MemberInstanceId, MemberTemplateId) as GDK.IRoomMember;
                if (member == null) {
                    LogMon.LogWarning($"LeaveRoomResponse.OnPostReceive() warning : can't get member type({MemberTemplateType}), instance({MemberInstanceId}), template({MemberTemplateId}) in room({room.debugInfo})");
                    return;
                }

                if (!room._LeaveMember(member)) {
                    LogMon.LogWarning($"LeaveRoomResponse.OnPostReceive() warning : Room({room.debugInfo}) _LeaveMember({member.debugInfo}) failed !!!");
                    return;
                }
			}
		}
	}	

	/// <summary>
	/// Matchmaking uses the List op of the Room type.
	/// </summary>
	[PacketData("Room_Matchmaking", (byte)BasePacketType.Room, (byte)BasePacketOp.List)]
	public class MatchmakingDataRequest : RequestPacketData {
		[PacketDataMember((byte)RoomNetworkData.RoomTemplateId)]
		public Guid RoomTemplateId;

		[PacketDataMember((byte)RoomNetworkData.RoomUserCount)]
		public int RoomUserCount;

		[PacketDataMember((byte)RoomNetworkData.MemberInstanceId)]
		public Guid MemberInstanceId;

		[PacketDataMember((byte)RoomNetworkData.MemberType)]
		public string MemberTemplateType;
		

		/// <summary>
		/// Initialised empty, but Send replaces it with the caller's dictionary, which may be null.
		/// </summary>
		[PacketDataMember((byte)RoomNetworkData.RoomCondition)]
		public Dictionary<string, string> RoomCondition = new Dictionary<string, string>();

		public override void Clear() {
			base.Clear();

			RoomTemplateId = Guid.Empty;
			MemberInstanceId = Guid.Empty;
			MemberTemplateType = string.Empty;
			RoomUserCount = 0;
			// The null check is needed because Send can store a null roomCondition here.
			if (RoomCondition != null)
				RoomCondition.Clear();
		}

		/// <summary>
		/// Takes the member from a Player, using its instance id and network branch name. The
		/// roomCondition dictionary is stored as passed, not copied.
		/// </summary>
		public static void Send(Guid roomTemplateId, NorneFen.GDK.Player player, int roomUserCount, Dictionary<string, string> roomCondition, params Action<RequestPacket, ResponsePacket>[] onResponse) {
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(MatchmakingDataRequest), onResponse);
			var packetData = requestPacket.packetData as MatchmakingDataRequest;
			packetData.RoomTemplateId = roomTemplateId;
			packetData.RoomUserCount = roomUserCount;
			packetData.RoomCondition = roomCondition;
			packetData.MemberInstanceId = player.instanceId;
			packetData.MemberTemplateType = player.GetNetworkBranchName();
			NetworkManager.instance.SendRequest(requestPacket);
		}

		/// <summary>
		/// Each call creates a new random RoomInstanceId, so two dummy matchmakings never name the
		/// same room. Only the room ids are set.
		/// </summary>
		public override ResponsePacket NewDummyResponse() {
			var responsePacket = base.NewDummyResponse();
			var packetData = responsePacket.packetData as MatchmakingDataResponse;

			packetData.RoomTemplateId = RoomTemplateId;
			packetData.RoomInstanceId = Guid.NewGuid();
			return responsePacket;
		}
	}

	[PacketData("Room_Matchmaking", (byte)BasePacketType.Room, (byte)BasePacketOp.List)]
	public class MatchmakingDataResponse : ResponsePacketData {
		[PacketDataMember((byte)RoomNetworkData.RoomTemplateId)]
		public Guid RoomTemplateId;

		[PacketDataMember((byte)RoomNetworkData.RoomInstanceId)]
		public Guid RoomInstanceId;

		/// <summary>
		/// Uses the MemberInstanceId tag, so this field carries the member that owns the room.
		/// </summary>
		[PacketDataMember((byte)RoomNetworkData.MemberInstanceId)]
		public Guid OwnerMemberInstanceId;

		public override void Clear() {
			base.Clear();

			RoomTemplateId = Guid.Empty;
			RoomInstanceId = Guid.Empty;
			OwnerMemberInstanceId = Guid.Empty;
		}

		public override void OnPostReceive(ResponsePacket response) {
			base.OnPostReceive(response);

			if (!string.IsNullOrEmpty(response.errorString)) {
				LogMon.LogError($"MatchmakingDataResponse OnPostReceive Error : {response.errorString}, Code : {response.errorCode}");
				return;
			}

			// Gets the room for the template and instance id, or requests it over the network, and
			// casts it to RoomBase. It then passes the owning member's instance id to
			// _OwnerMember.
			var room = GDK.RoomManager.instance.GetOrRequestNetworkInstance(RoomTemplateId, RoomInstanceId, false, true, null) as GDK.RoomBase;
			room._OwnerMember(OwnerMemberInstanceId);
		}
	}

	[PacketData("Room_Relay", (byte)BasePacketType.Room, (byte)BasePacketOp.Relay)]
	public class RelayRoomDataRequest : RequestPacketData {
		[PacketDataMember((byte)RoomNetworkData.RoomTemplateId)]
		public Guid RoomTemplateId;

		[PacketDataMember((byte)RoomNetworkData.RoomInstanceId)]
		public Guid RoomInstanceId;

		[PacketDataMember((byte)RoomNetworkData.MemberInstanceId)]
		public Guid SenderMemberInstanceId;
		
		[PacketDataMember((byte)RoomNetworkData.Data)]
		public byte[] Data;

		[PacketDataMember((byte)RoomNetworkData.DataType)]
		public int DataType;

		public override void Clear() {
			base.Clear();

			RoomTemplateId = Guid.Empty;
			RoomInstanceId = Guid.Empty;
			SenderMemberInstanceId = Guid.Empty;
			Data = null;
			DataType = 0;
		}

		/// <summary>
		/// The sender is the templateInstance's instance id. The data array is stored as given, not
		/// copied.
		/// </summary>
		public static void Send(GDK.RoomBase room, ITemplateInstanceBase templateInstance, byte[] data, int dataType, params Action<RequestPacket, ResponsePacket>[] onResponse) {
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(RelayRoomDataRequest), onResponse);
			var packetData = requestPacket.packetData as RelayRoomDataRequest;
			packetData.RoomTemplateId = room.templateId;
			packetData.RoomInstanceId = room.instanceId;
			packetData.SenderMemberInstanceId = templateInstance.instanceId;
			packetData.Data = data;
			packetData.DataType = dataType;
			NetworkManager.instance.SendRequest(requestPacket);
		}

		/// <summary>
		/// Echoes the room ids, the sender and the Data from the request, and reports Success.
		/// </summary>
		public override ResponsePacket NewDummyResponse() {
			var responsePacket = base.NewDummyResponse();
			var packetData = responsePacket.packetData as RelayRoomDataResponse;
			packetData.Result = RoomRequestResult.Success;
			packetData.RoomTemplateId = RoomTemplateId;
			packetData.RoomInstanceId = RoomInstanceId;
			packetData.SenderMemberInstanceId = SenderMemberInstanceId;
			packetData.Data = Data;
			return responsePacket;
		}
	}

	[PacketData("Room_Relay", (byte)BasePacketType.Room, (byte)BasePacketOp.Relay)]
	public class RelayRoomDataResponse : ResponsePacketData {
		[PacketDataMember((byte)RoomNetworkData.Result)]
		public RoomRequestResult Result;

		[PacketDataMember((byte)RoomNetworkData.RoomTemplateId)]
		public Guid RoomTemplateId;

		[PacketDataMember((byte)RoomNetworkData.RoomInstanceId)]
		public Guid RoomInstanceId;

		[PacketDataMember((byte)RoomNetworkData.MemberInstanceId)]
		public Guid SenderMemberInstanceId;

		[PacketDataMember((byte)RoomNetworkData.Data)]
		public byte[] Data;

		[PacketDataMember((byte)RoomNetworkData.DataType)]
		public int DataType;

		public override void Clear() {
			base.Clear();

			RoomTemplateId = Guid.Empty;
			RoomInstanceId = Guid.Empty;
			SenderMemberInstanceId = Guid.Empty;
			Data = null;
			DataType = 0;
		}

		/// <summary>
		/// If the room is not found, the relayed data is dropped without a log, unlike the join and
		/// leave responses. Otherwise the sender, data and data type are handed to _RelayRoom.
		/// </summary>
		public override void OnPostReceive(ResponsePacket response) {
			base.OnPostReceive(response);

			if (!string.IsNullOrEmpty(response.errorString)) {
				LogMon.LogError($"RelayRoomDataResponse OnPostReceive Error : {response.errorString}, Code : {response.errorCode}");
				return;
			}

			var room = GDK.RoomManager.instance.GetInstance(RoomInstanceId);
			if (null != room) {
				room._RelayRoom(SenderMemberInstanceId, Data, DataType);
			}
		}
	}
	#endregion Room
}

namespace NorneFen.Network{
	#region UpdateSNS

	/// <summary>
	/// Tagged with the SNS type and the Info op. UpdateSNSInfoResponse uses the same pair.
	/// </summary>
	[PacketData("UpdateSNSInfo", (byte)BasePacketType.SNS, (byte)BasePacketOp.Info)]
	public class UpdateSNSInfoRequest : RequestPacketData {
		[PacketDataMember(1)]
		public Guid UserId;

		[PacketDataMember(2)]
		public string SnsType;

		/// <summary>
		/// Null by default, unlike the other dictionary fields here. Clear sets it back to null.
		/// </summary>
		[PacketDataMember(3)]
		public Dictionary<string, string> InfoValues;

		public override bool autoResend { get { return true; } }
		public override void Clear() {
			base.Clear();
			UserId = Guid.Empty;
			SnsType = null;
			InfoValues = null;
		}

		/// <summary>
		/// SNS 정보를 업데이트 요청하고 결과를 돌려준다.
		/// <br/> infoValues는 SNS에서 얻은 정보를 NorneFen 정보에 병합하기 위해 필요하다.
		/// </summary>
		public static void Send(Guid userId, string snsType, Dictionary<string, string> infoValues, Action<RequestPacket, ResponsePacket> onResponse = null) {
			// An empty userId logs and returns before a packet is created.
			if (userId == Guid.Empty) {
				LogMon.LogError("UpdateSNSInfoRequest.Send() error : Guid is Empty !!!");
				return;
			}

			// onResponse is a single optional callback here, not a params array.
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(UpdateSNSInfoRequest), onResponse);
			var packetData = requestPacket.packetData as UpdateSNSInfoRequest;
			packetData.UserId = userId;
			packetData.SnsType = snsType;
			// Copies the caller's dictionary, so later changes to infoValues do not reach the
			// packet. A null infoValues makes the Dictionary copy constructor throw
			// ArgumentNullException.
			packetData.InfoValues = new Dictionary<string, string>(infoValues);
			NetworkManager.instance.SendRequest(requestPacket);
		}

		/// <summary>
		/// Echoes only UserId.
		/// </summary>
		public override ResponsePacket NewDummyResponse() {
			var responsePacket = base.NewDummyResponse();
			var packetData = responsePacket.packetData as UpdateSNSInfoResponse;
			packetData.UserId = UserId;
			return responsePacket;
		}
	}

	[PacketData("UpdateSNSInfo", (byte)BasePacketType.SNS, (byte)BasePacketOp.Info)]
	public class UpdateSNSInfoResponse : ResponsePacketData {
		/// <summary>
		/// These are static and shared by all code, so a change made to either one is seen
		/// everywhere.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> EmptySnsInfo = new Dictionary<string, Dictionary<string, string>>();
		public static Dictionary<string, string> EmptyGameInfo = new Dictionary<string, string>();

		[PacketDataMember(1)]
		public Guid UserId;

		/// <summary>
		/// Reads UserId from the data of the request packet this response belongs to. It can differ
		/// from the UserId field, which comes from the response itself.
		/// </summary>
		public Guid RequestUserId { get { return (requestPacket.packetData as UpdateSNSInfoRequest).UserId; } }

		public override void Clear() {
			base.Clear();
			UserId = Guid.Empty;
		}
	}

	#endregion UpdateSNS
}
