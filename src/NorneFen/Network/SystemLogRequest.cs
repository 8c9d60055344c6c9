/*
 * Sends a log record to the server without needing authentication and with automatic resend. Send2
 * turns a flat list of name/value strings into a dictionary and calls Send. The main Send fills in
 * the logged-in user when no user is given, cuts each message to MAX_MESSAGE_LENGTH characters and
 * queues the request. The other Send overload does the same from a NetworkSystemLog. The reply
 * only echoes a user id, and RequestUserId reads the id from the request that produced the reply.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("Log", (byte)BasePacketType.System, (byte)BasePacketOp.Log)]
    public class SystemLogRequest : RequestPacketData
    {
    	/// <summary>
    	/// Cap in characters for ShortMessage and FullMessage. Longer text is cut with Substring;
    	/// for example, a 30005-character message keeps its first 30000 characters.
    	/// </summary>
    	public const int MAX_MESSAGE_LENGTH = 30000;

        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(11)]
			public NetworkSystemLogLevel LogLevel;
			[PacketDataMemberAttribute(12)]
			public System.String ShortMessage;
			[PacketDataMemberAttribute(13)]
			public System.String FullMessage;
			[PacketDataMemberAttribute(21)]
			public System.Collections.Generic.Dictionary<System.String, System.String> LogValues;
		

        public SystemLogRequest()
        {

        }

		public override bool needAuthentication
		{
			get
			{
				return false;
			}
		}

		public override bool autoResend
		{
			get
			{
				return true;
			}
		}

		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
			LogLevel = NetworkSystemLogLevel.Emergency;
			ShortMessage = null;
			FullMessage = null;
			LogValues = null;
        }

		public static void Send2(System.Guid userId, NetworkSystemLogLevel logLevel, string shortMessage, string fullMessage, params string[] logValues)
		{
			// An odd count means a name lacks its value. For example, ("level", "3", "tag") logs
			// an error and sends nothing.
			if (logValues.Length % 2 == 1)
			{
				LogMon.LogError("SystemLogs.AddLog() error : logValues must be name/value pair !!!");
				return;
			}

			var logValuePair = new System.Collections.Generic.Dictionary<string, string>();
			for (int i = 0; i < logValues.Length - 1; i += 2)
			{
				// A null value becomes an empty string; for example, ("a", "1", "b", null) gives
				// a=1 and b="". A repeated name makes Dictionary.Add throw.
				logValuePair.Add(logValues[i], logValues[i + 1] == null ? string.Empty : logValues[i + 1]);
			}

			Send(userId, logLevel, shortMessage, fullMessage, logValuePair, null);
		}

		public static void Send(System.Guid userId, NetworkSystemLogLevel logLevel, string shortMessage, string fullMessage, System.Collections.Generic.Dictionary<System.String, System.String> logValues = null, System.Action<RequestPacket, ResponsePacket> onResponse = null)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(SystemLogRequest), onResponse);
			var pd = requestPacket.packetData as SystemLogRequest;

			if (logValues == null)
			{
				logValues = new System.Collections.Generic.Dictionary<string, string>();
			}

			// LoginManager.instance is checked first, so the fallback is skipped when no login
			// manager exists, and the Empty id is then sent as is.
			if (userId == System.Guid.Empty && LoginManager.instance)
			{
				userId = LoginManager.instance.selfUserId;
			}

  			pd.UserId = userId;
  			pd.LogLevel = logLevel;

  			// Null messages pass through unchanged; only messages over the cap are cut.
  			if (shortMessage != null && shortMessage.Length > MAX_MESSAGE_LENGTH)
  			{
                pd.ShortMessage = shortMessage.Substring(0, MAX_MESSAGE_LENGTH);
  			}
  			else
  			{
  			    pd.ShortMessage = shortMessage;
  			}

  			if (fullMessage != null && fullMessage.Length > MAX_MESSAGE_LENGTH)
  			{
                pd.FullMessage = fullMessage.Substring(0, MAX_MESSAGE_LENGTH);
  			}
  			else
  			{
  			    pd.FullMessage = fullMessage;
  			}
  				
  			pd.LogValues = logValues; 			
			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

		public static void Send(System.Guid userId, NetworkSystemLog systemLog)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(SystemLogRequest), null);
			var pd = requestPacket.packetData as SystemLogRequest;

			// This overload attaches no callback and passes systemLog.values through unchanged,
			// with no empty-dictionary substitution.
			if (userId == System.Guid.Empty && LoginManager.instance)
			{
				userId = LoginManager.instance.selfUserId;
			}

  			pd.UserId = userId;
  			pd.LogLevel = systemLog.level;
  			
  			if (systemLog.name != null && systemLog.name.Length > MAX_MESSAGE_LENGTH)
  			{
                pd.ShortMessage = systemLog.name.Substring(0, MAX_MESSAGE_LENGTH);
  			}
  			else
  			{
  			    pd.ShortMessage = systemLog.name;
  			}

  			if (systemLog.desc != null && systemLog.desc.Length > MAX_MESSAGE_LENGTH)
  			{
                pd.FullMessage = systemLog.desc.Substring(0, MAX_MESSAGE_LENGTH);
  			}
  			else
  			{
  			    pd.FullMessage = systemLog.desc;
  			}

  			pd.LogValues = systemLog.values; 
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

        public override ResponsePacket NewDummyResponse()
        {
            var pk = base.NewDummyResponse();
			var pd = pk.packetData as SystemLogResponse;
			pd.UserId = this.UserId;
            return pk;
        }
    }

    [PacketDataAttribute("Log", (byte)BasePacketType.System, (byte)BasePacketOp.Log)]
    public class SystemLogResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;
		

        public SystemLogResponse()
        {

        }

		public System.Guid RequestUserId
		{
			// Requires requestPacket to hold a SystemLogRequest; otherwise the cast yields null
			// and the field access throws.
			get { return (requestPacket.packetData as SystemLogRequest).UserId; }
		}

		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
        }
    }

}
