/*
 * Asks the server to start auto play. The request carries user, character, template and scene ids,
 * the PK timer end, and the seed and time of the local simulation. The offline dummy reply echoes
 * the character id and always reports success.
 */
using System;
using NorneFen.Network;

namespace TORRILIO
{
	[PacketData("Auto", (byte)PacketType.Auto, (byte)BasePacketOp.Update)]
	public class UpdateAutoRequest : RequestPacketData
	{
		[PacketDataMember(1)]
		public Guid UserId;
		[PacketDataMember(2)]
		public Guid CharacterId;
		[PacketDataMember(3)]
		public Guid TemplateId;
		[PacketDataMember(4)]
		public Guid SceneId;
		[PacketDataMember(5)]
		public DateTime PKTimerEnd;
		[PacketDataMember(6)]
		public int SimulationSeed;
		[PacketDataMember(7)]
		public float SimulationTime;

		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			CharacterId = Guid.Empty;
			TemplateId = Guid.Empty;
			SceneId = Guid.Empty;
			SimulationSeed = 0;
			SimulationTime = 0.0f;
		}

		public static void Send(Guid userId, Guid characterId, Guid templateId, Guid sceneId, DateTime pkTimerEnd, int simulationSeed, float simulationTime, Action<RequestPacket, ResponsePacket> onResponse)
		{
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(UpdateAutoRequest), onResponse);
			var requestData = requestPacket.packetData as UpdateAutoRequest;
			requestData.UserId = userId;
			requestData.CharacterId = characterId;
			requestData.TemplateId = templateId;
			requestData.SceneId = sceneId;
			requestData.PKTimerEnd = pkTimerEnd;
			requestData.SimulationSeed = simulationSeed;
			requestData.SimulationTime = simulationTime;
			NetworkManager.instance.SendRequest(requestPacket);
		}

		public override ResponsePacket NewDummyResponse()
		{
			var responsePacket = base.NewDummyResponse();
			var responseData = responsePacket.packetData as UpdateAutoResponse;
			// An empty user id is replaced by a new one, so the dummy reply never carries an empty
			// user.
			responseData.UserId = UserId == Guid.Empty ? Guid.NewGuid() : UserId;
			responseData.CharacterId = CharacterId;
			responseData.UpdateSuccess = true;
			return responsePacket;
		}
	}
}
