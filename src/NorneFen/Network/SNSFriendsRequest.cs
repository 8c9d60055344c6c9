/*
 * Requests a user's SNS friend list and merges the returned per-friend data into users already
 * known locally. The response carries two dictionaries keyed by friend id string: one maps each
 * friend to per-provider SNS profile values, the other to custom key-value data. OnPostReceive
 * collects the ids from the custom dictionary, resolves each to a user through LoginManager,
 * attaches SNS users and custom data to it, and adds it to the owner's friends. NewDummyResponse
 * supplies the shared empty dictionary for both fields, so no friend is visited.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.Network
{
	//--------------------------------------------------------------------------------
	[PacketDataAttribute("SNSFriendList", (byte)BasePacketType.SNS, (byte)BasePacketOp.List)]
	public class SNSFriendsRequest : RequestPacketData
	{
		[PacketDataMemberAttribute(1)]
		public Guid UserId;

		//--------------------------------------------------------------------------------
		public SNSFriendsRequest() { }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			UserId = Guid.Empty;
		}

		//--------------------------------------------------------------------------------
		public static void Send(Guid userId, Action<RequestPacket, ResponsePacket> onResponse)
		{
			// An empty user id logs an error and returns before a packet exists, so the callback
			// never fires.
			if (userId == Guid.Empty)
			{
				LogMon.LogError("SNSFriendsRequest.Send() error : Guid is Empty !!!");
				return;
			}

			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(SNSFriendsRequest), onResponse);
			var request = packet.packetData as SNSFriendsRequest;
			{
				request.UserId = userId;
			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public override ResponsePacket NewDummyResponse()
		{
			var response = base.NewDummyResponse();
			var data = response.packetData as SNSFriendsResponse;
			{
				data.UserId = UserId;
				// Both fields point at the same shared dictionary; with no keys, OnPostReceive
				// collects no ids and adds no friends.
				data.UserSnsInfo = SNSFriendsResponse.EmptyInfo;
				data.UserCustomInfo = SNSFriendsResponse.EmptyInfo;
			}
			return response;
		}
	}

	//--------------------------------------------------------------------------------
	[PacketDataAttribute("SNSFriendList", (byte)BasePacketType.SNS, (byte)BasePacketOp.List)]
	public class SNSFriendsResponse : ResponsePacketData
	{
		[PacketDataMemberAttribute(1)]
		public Guid UserId;

		[PacketDataMemberAttribute(2)]
		public Dictionary<string, object> UserSnsInfo;

		[PacketDataMemberAttribute(3)]
		public Dictionary<string, object> UserCustomInfo;

		//--------------------------------------------------------------------------------
		public static Dictionary<string, object> EmptyInfo = new Dictionary<string, object>();

		//--------------------------------------------------------------------------------
		public SNSFriendsResponse() { }

		//--------------------------------------------------------------------------------
		public Guid RequestUserId { get { return (requestPacket.packetData as SNSFriendsRequest).UserId; } }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			UserId = Guid.Empty;

			// Nulled rather than emptied; OnPostReceive checks UserCustomInfo for null before
			// reading its keys.
			UserSnsInfo = null;
			UserCustomInfo = null;

			mTempUserIds.Clear();
		}
		
		//--------------------------------------------------------------------------------
		List<string> mTempUserIds = new List<string>();

		//--------------------------------------------------------------------------------
		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			// Only ids that have an entry in UserCustomInfo are visited; an id present only in
			// UserSnsInfo is never processed.
			if (UserCustomInfo != null)
				mTempUserIds.AddRange(UserCustomInfo.Keys);

			// If the owning user is not known to LoginManager, nothing is merged.
			var user = ManagerBase<LoginManager>.instance.GetUser(UserId);
			if (user != null)
			{
				for (int i = 0; i < mTempUserIds.Count; i++)
				{
					//커스텀에 대한 처리.
					{
						// Each key must be Guid text; new Guid throws FormatException for any
						// other string.
						var user2Id = new Guid(mTempUserIds[i]);
						var user2 = ManagerBase<LoginManager>.instance.GetUser(user2Id);
						// A friend unknown to LoginManager is logged and skipped, not created.
						if (user2 == null)
						{
							LogMon.LogError("SNSFriendsResponse.OnPostReceive() error : no friend (" + user2Id + ") !!!");
							continue;
						}

						object snsInfo;
						// Each SNS entry maps a provider name to a string dictionary; values of
						// any other type fail the as casts and are ignored.
						if (UserSnsInfo.TryGetValue(mTempUserIds[i], out snsInfo) == true)
						{
							var snsInfos = snsInfo as Dictionary<string, object>;
							if (snsInfos != null)
							{
								foreach (var pair in snsInfos)
								{
									var provider = pair.Key;
									var values = pair.Value as Dictionary<string, string>;
									if (values != null)
									{
										string snsId = null;
										string name = null;
										string pictureURL = null;
										if (values.TryGetValue("ID", out snsId) == false)
											snsId = null;
										if (values.TryGetValue("Name", out name) == false)
											name = null;
										if (values.TryGetValue("PictureURL", out pictureURL) == false)
											pictureURL = null;

										// A provider entry is used only when ID, Name and
										// PictureURL are all present and non-empty; an entry with
										// an empty PictureURL, for example, adds nothing.
										if (string.IsNullOrEmpty(snsId) == false && string.IsNullOrEmpty(name) == false && string.IsNullOrEmpty(pictureURL) == false)
										{
											// The provider name and the true flag are passed
											// through unchanged; a null result skips just this
											// provider.
											var snsUser = ManagerBase<SNS.SNSManager>.instance.GetUser(snsId, pair.Key, true);
											if (snsUser == null)
												continue;

											snsUser.name = name;
											snsUser.pictureURL = pictureURL;

											user2.AddSnsUser(snsUser);
										}
									}
								}
							}
						}

						object customInfo;
						// Every custom pair is copied onto the friend, and a Name entry also
						// becomes the friend's userName.
						if (UserCustomInfo.TryGetValue(mTempUserIds[i], out customInfo) == true)
						{
							var customInfos = customInfo as Dictionary<string, string>;
							if (customInfos != null)
							{
								foreach (var pair in customInfos)
								{
									user2.SetSnsCustomData(pair.Key, pair.Value);
								}

								string name;
								if (customInfos.TryGetValue("Name", out name) == true && name != null)
								{
									user2.userName = name.ToString();
								}
							}
						}

						// When the owner's own id appears among the keys, the owner is updated but
						// not added as their own friend.
						if (user2 != user)
							user.AddFriend(user2);
					}
				}
			}
		}
	}
}
