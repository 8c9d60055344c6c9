/*
 * Asks the server for the auto-play state of one user's character. Send fills both ids and sends
 * the request. NewDummyResponse answers offline from the local character instance. An unknown
 * character gets an UNKNOWN error. A demo build reports the character's hunting scene with faked
 * times. Otherwise the answer is "not auto played", with the current scene.
 */
using System;
using NorneFen;
using NorneFen.Network;
using NorneFen.GDK;

namespace TORRILIO
{
	[PacketData("Auto", (byte)PacketType.Auto, (byte)BasePacketOp.Result)]
	public class AutoResultRequest : RequestPacketData
	{
		[PacketDataMember(1)]
		public Guid UserId;
		[PacketDataMember(2)]
		public Guid CharacterId;

		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			CharacterId = Guid.Empty;
		}

		public static void Send(Guid userId, Guid characterId, Action<RequestPacket, ResponsePacket> onResponse)
		{
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(AutoResultRequest), onResponse);
			var requestData = requestPacket.packetData as AutoResultRequest;
			requestData.UserId = userId;
			requestData.CharacterId = characterId;
			NetworkManager.instance.SendRequest(requestPacket);
		}

		public override ResponsePacket NewDummyResponse()
		{
			var responsePacket = base.NewDummyResponse();
			var responseData = responsePacket.packetData as AutoResultResponse;
			var player = PlayerManager.instance.GetPlayer(UserId) as Player;
			var character = CharacterManager.instance.GetInstance(CharacterId) as Character;
			responseData.UserId = UserId;
			// The character is looked up by CharacterId, so an id with no local instance produces
			// the error reply.
			if(!character)
			{
				responseData.ErrorCode = NetworkErrorCode.UNKNOWN;
				responseData.Error = "DummyResponse Error";
			}
			else if(AppManager.instance.isDemo)
			{
				responseData.CharacterId = character.instanceId;
				responseData.IsAutoPlayed = false;
				responseData.SceneId = character.huntingSceneId;
				// In demo builds, a character with a hunting scene pretends it registered three
				// minutes ago, and is simulated for them; otherwise MinValue means not registered.
				if(character.huntingSceneId != Guid.Empty)
				{
					responseData.RegisterTime = Clock.UtcNow.AddMinutes(-3);
					responseData.LastUpdatedTime = responseData.RegisterTime;
					// The three minutes since then are the time to simulate.
					responseData.SimulatedTime = (float)(Clock.UtcNow - responseData.RegisterTime).TotalSeconds;
				}
				else
				{
					responseData.RegisterTime = DateTime.MinValue;
					responseData.LastUpdatedTime = responseData.RegisterTime;
				}
			}
			else
			{
				// Outside demo builds no times are set, and the scene is the character's current
				// one, not its hunting scene.
				responseData.CharacterId = character.instanceId;
				responseData.IsAutoPlayed = false;
				responseData.SceneId = character.sceneId;
			}
			return responsePacket;
		}
	}
}
