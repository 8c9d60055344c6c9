/*
 * Singleton manager that holds chat channel prototypes and live channels, and dispatches network
 * chat events to the right channel by id. CreateChannel clones a prototype, found by channelType,
 * under this object and registers the clone in channelList. GetChannel and DeleteChannel search
 * that list linearly. The On* handlers look up the channel, log a warning if it is missing, and
 * otherwise forward to CheckMember, ClearMember, AddMessage or SendChatMessage.
 */
using NorneFen.Network;
using NorneFen.UI;
using NorneFen.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	public class ChatManager : ManagerBase<ChatManager>
	{
		/// <summary>
		/// Prototype channels matched by channelType; they are cloned, not used directly.
		/// </summary>
		public List<ChatChannel> channelTypeList = new List<ChatChannel>();

		public List<ChatChannel> channelList = new List<ChatChannel>();

		/// <summary>
		/// Static so the channel-type attribute can call it; returns null when no instance exists.
		/// </summary>
		public static List<ChatChannel> GetChannelTypes()
		{
			return instance ? instance.channelTypeList : null;
		}

		public ChatChannel GetChannelType(string channelType)
		{
			foreach (ChatChannel chatChannel in channelTypeList)
				if (chatChannel && Generic.EqualsOrdinal(chatChannel.channelType, channelType))
					return chatChannel;

			return null;
		}

		public ChatChannel CreateChannel(string channelType, int channelId, string channelName, bool findExist = false)
		{
			// Channel ids stay unique: an existing id returns that channel only when findExist is
			// true, and null otherwise.
			ChatChannel findChannel = GetChannel(channelId);

			if (findChannel)
				return findExist ? findChannel : null;

			ChatChannel newChannel = GetChannelType(channelType);

			if (!newChannel)
			{
				LogMon.LogError("ChatManager.CreateChannel() error : ChannelType (" + channelType + "), ChannelId (" + channelId + "), ChannelName (" + channelName + "), no ChannelType !!!");
				return null;
			}

			// The clone is added to channelList, so GetChannel can find it through this
			// method.
			newChannel = Generic.Instantiate(newChannel, transform);
			newChannel.channelId = channelId;
			newChannel.channelName = channelName;
			channelList.Add(newChannel);

			return newChannel;
		}

		public ChatChannel GetChannel(int channelId)
		{
			foreach (ChatChannel chatChannel in channelList)
				if (chatChannel && chatChannel.channelId == channelId)
					return chatChannel;

			return null;
		}

		public void DeleteChannel(int channelId)
		{
			for (int i = 0; i < channelList.Count; i++)
			{
				ChatChannel chatChannel = channelList[i];

				if (chatChannel && chatChannel.channelId == channelId)
				{
					// Only the first channel with the id is removed; the loop breaks right after
					// RemoveAt, so the shifted index is never read.
					Destroy(chatChannel);
					channelList.RemoveAt(i);
					break;
				}
			}
		}

		public virtual void OnSuccessEnterChannel(int channelId, Guid userId, string userName)
		{
			ChatChannel channel = instance.GetChannel(channelId);

			if (!channel)
			{
				LogMon.LogWarning("ChatManager.OnSuccessEnterChannel() warning : can't find ChannelId (" + channelId + "), UserId (" + userId + "), UserName (" + userName + ") !!!");
				return;
			}

			channel.CheckMember(userId, userName);
		}

		public virtual void OnFailureEnterChannel(int channelId, Guid userId, string userName, ChatEnterResult result)
		{
			LogMon.Log("ChatManager.OnFailreEnterChannel() : ChannelId (" + channelId + "), UserId (" + userId + "), UserName (" + userName + "), Result (" + result + ")");
		}

		public virtual void OnLeaveChannel(int channelId, Guid userId, string userName)
		{
			ChatChannel channel = GetChannel(channelId);

			if (!channel)
			{
				LogMon.LogWarning("ChatManager.OnLeaveChannel() warning : can't find ChannelId (" + channelId + "), UserId (" + userId + "), UserName (" + userName + ") !!!");
				return;
			}

			channel.ClearMember(userId);
		}

		public virtual void OnReceiveChatMessage(int channelId, Guid userId, string userName, string message)
		{
			ChatChannel channel = GetChannel(channelId);

			if (!channel)
			{
				LogMon.LogWarning("ChatManager.OnReceiveChatMessage() warning : can't find ChannelId (" + channelId + "), UserId (" + userId + "), UserName (" + userName + ") !!!");
				return;
			}

			channel.AddMessage(userId, userName, message);
		}

		/// <summary>
		/// Local input goes out through the channel's SendChatMessage, and nothing is added to the
		/// channel's messageList here.
		/// </summary>
		public virtual void OnInputChatMessage(int channelId, Guid userId, string userName, string message)
		{
			ChatChannel channel = GetChannel(channelId);

			if (!channel)
			{
				LogMon.LogWarning("ChatManager.OnInputChatMessage() warning : can't find ChannelId (" + channelId + "), UserId (" + userId + "), UserName (" + userName + ") !!!");
				return;
			}

			channel.SendChatMessage(userId, userName, message);
		}
	}
}
