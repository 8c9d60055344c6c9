/*
 * Uploads template definitions as JSON keyed by template id string, or asks for templates to be
 * cleared by sending ids with empty values; both carry the app version. Both Send methods skip
 * repeated keys, so each id appears once. On an OK reply the returned dictionary goes to
 * TemplateNetworkManager, and a dummy reply hands back the request's own dictionary.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.Network
{
	//--------------------------------------------------------------------------------
	[PacketDataAttribute("Template_Data", (byte)BasePacketType.Template, (byte)BasePacketOp.Data)]
	public class TemplateRequest : RequestPacketData
	{
		[PacketDataMemberAttribute(1)]
		public string ClientVersion;

		[PacketDataMemberAttribute(2)]
		public Dictionary<string, object> TemplateDict = new Dictionary<string, object>();		//(Key:TemplateBase.templateId, Json:TemplateBase)

		//--------------------------------------------------------------------------------
		public TemplateRequest() { }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			// The dictionary object is kept and emptied rather than replaced.
			TemplateDict.Clear();
		}

		//--------------------------------------------------------------------------------
		public static void Send(List<ITemplateBase> templateList, params Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(TemplateRequest), onResponse);
			{
				var request = packet.packetData as TemplateRequest;

				request.ClientVersion = ManagerBase<AppManager>.instance.appVersion;

				// For example, two templates sharing one id: the first is stored as JSON, the
				// second is logged with the earlier entry and skipped.
				for (int i = 0; i < templateList.Count; i++)
				{
					object temp;
					if (request.TemplateDict.TryGetValue(templateList[i].templateId.ToString(), out temp) == true)
					{
						LogMon.LogError("TemplateRequest.Send() error : duplicate template, new (" + templateList[i].templateName + ") !!!\nOLD - " + temp.ToString());
						continue;
					}

					request.TemplateDict.Add(templateList[i].templateId.ToString(), templateList[i].ToJson());
				}
			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public static void SendClear(List<string> templateList, params Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(TemplateRequest), onResponse);
			{
				var request = packet.packetData as TemplateRequest;

				request.ClientVersion = ManagerBase<AppManager>.instance.appVersion;

				for (int i = 0; i < templateList.Count; i++)
				{
					// Repeated ids in the clear list are skipped without a log entry.
					if (request.TemplateDict.ContainsKey(templateList[i]) == true)
						continue;

					// An empty string value marks an id sent with no template body.
					request.TemplateDict.Add(templateList[i], string.Empty);
				}
			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public override ResponsePacket NewDummyResponse()
		{
			var response = base.NewDummyResponse();
			var request = response.request.packetData as TemplateRequest;
			var data = response.packetData as TemplateResponse;
			{
				// The response gets the same dictionary object as the request, not a copy.
				data.TemplateDict = request.TemplateDict;
			}
			return response;
		}
	}

	//--------------------------------------------------------------------------------
	[PacketDataAttribute("Template_Data", (byte)BasePacketType.Template, (byte)BasePacketOp.Data)]
	public class TemplateResponse : ResponsePacketData
	{
		[PacketDataMemberAttribute(1)]
		public Dictionary<string, object> TemplateDict = new Dictionary<string, object>();		//(Key:TemplateBase.templateId, Json:TemplateBase)

		//--------------------------------------------------------------------------------
		public TemplateResponse() { }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			TemplateDict.Clear();
		}

		//--------------------------------------------------------------------------------
		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			// The dictionary is applied only on an OK code and only when TemplateNetworkManager
			// exists.
			if (response.errorCode == NetworkErrorCode.OK)
			{
				if (TemplateNetworkManager.instance != null)
				{
					TemplateNetworkManager.instance.SetTemplateDict(TemplateDict);
				}
			}
		}
	}
}
