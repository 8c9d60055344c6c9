using System;
using System.Collections.Generic;
using NorneFen.Network;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// Request and response share the same PacketData id, which pairs them.
	/// </summary>
	[PacketData("Auto", (byte)PacketType.Auto, (byte)BasePacketOp.Data)]
	public class AutoRequest : RequestPacketData
	{
		[PacketDataMember(1)]
		public Guid UserId;
		[PacketDataMember(2)]
		public Guid SceneId;
		[PacketDataMember(3)]
		public bool DummyOnly;
		[PacketDataMember(4)]
		public string[] SpawnedNames;
		/// <summary>
		/// Reused buffer so repeated sends avoid building a new list; a copy goes into the
		/// serialized array.
		/// </summary>
		private List<string> mSpawnedNames = new List<string>();

		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			SceneId = Guid.Empty;
			DummyOnly = false;
			SpawnedNames = null;
			mSpawnedNames.Clear();
		}

		public static void Send(Guid userId, Guid sceneId, SceneSpawnManager sceneSpawnManager, bool dummyOnly, Action<RequestPacket, ResponsePacket> onResponse)
		{
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(AutoRequest), onResponse);
			var requestData = requestPacket.packetData as AutoRequest;
			requestData.UserId = userId;
			requestData.SceneId = sceneId;
			requestData.DummyOnly = dummyOnly;
			// Without a spawn manager, SpawnedNames is left untouched from whatever it held before
			// (null after Clear).
			if(sceneSpawnManager)
			{
				requestData.mSpawnedNames.Clear();
				foreach(var otherPlayer in sceneSpawnManager.otherPlayers)
				{
					requestData.mSpawnedNames.Add(otherPlayer.character.characterName);
				}
				requestData.SpawnedNames = requestData.mSpawnedNames.ToArray();
			}
			NetworkManager.instance.SendRequest(requestPacket);
		}

		/// <summary>
		/// Offline response: a new user's character is built from the player's template with fresh
		/// ids, and gets a random name in the range AutoDummy_1000 to AutoDummy_9999.
		/// </summary>
		public override ResponsePacket NewDummyResponse()
		{
			var responsePacket = base.NewDummyResponse();
			var responseData = responsePacket.packetData as AutoResponse;
			var character = CharacterManager.instance.CreateInstance(D.selfCharacter.templateId, Guid.NewGuid()) as Character;
			character.sceneId = SceneId;
			// Of a level that the scene's other players have, as the server picks them for the scene.
			Vector2 levels = (SceneManager.instance.GetTemplate(SceneId) as Scene).spawnManager.otherPlayerLevels;
			character.levelContainer.Level = Mathf.Round(UnityEngine.Random.Range(levels.x, levels.y));
			// The other player is another user (UserId is the one who asks), named as its character.
			responseData.UserId = Guid.NewGuid();
			responseData.TemplateId = character.templateId;
			responseData.CharacterId = character.instanceId;
			responseData.InstanceName = character.characterName = "AutoDummy_" + UnityEngine.Random.Range(1000, 10000);
			responseData.IsDummy = true;
			return responsePacket;
		}
	}
}
