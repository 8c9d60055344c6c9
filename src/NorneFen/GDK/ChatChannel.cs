/*
 * Chat channel component that tracks members by user Guid, stores received messages, and can echo
 * them to a named console. AddMessage registers or renames the sender through CheckMember and
 * keeps the text. When consoleName is set and a ConsoleManager exists, it builds a pooled
 * ConsoleItemText through MakeConsoleItem and routes it to that console. Outgoing text goes
 * straight to ChatMessageRequest with this channel's id, and channelType serves as the
 * IKeySelection key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Network;
using NorneFen.Util;

namespace NorneFen.GDK
{
	public class ChatChannel : MonoBehaviour, IKeySelection
	{
		/// <summary>
		/// mMemberList keeps join order, and mMemberDict maps the same ids to their latest names;
		/// both change together.
		/// </summary>
		List<Guid> mMemberList = new List<Guid>();

		Dictionary<Guid, string> mMemberDict = new Dictionary<Guid, string>();

		public string channelType;
		public int channelId;
		public string channelName;

		[SerializeField]
		string _consoleName;

		[Localization]
		public string messageWIthUserName;

		[Localization]
		public string messageWIthoutUserName;

		public List<string> messageList = new List<string>();

		public string selectionKey { get { return channelType; } }

		public object selectionValue { get { return this; } }

		public virtual string consoleName
		{
			get => _consoleName;

			set => _consoleName = value;
		}

		protected virtual void OnEnterMember(Guid userId, string userName) { }
		protected virtual void OnLeaveMember(Guid userId, string userName) { }

		public void CheckMember(Guid userId, string userName)
		{
			string validUserName;

			// A new id fires OnEnterMember, while a known id with a different name only updates
			// the stored name and fires no callback.
			if (!mMemberDict.TryGetValue(userId, out validUserName))
			{
				mMemberDict.Add(userId, userName);
				mMemberList.Add(userId);

				OnEnterMember(userId, userName);
			}
			else if (!Generic.EqualsOrdinal(validUserName, userName))
			{
				mMemberDict[userId] = userName;
			}
		}

		public void ClearMember(Guid userId)
		{
			string validUserName;

			// Unknown ids are ignored, and OnLeaveMember receives the stored name rather than one
			// from the caller.
			if (mMemberDict.TryGetValue(userId, out validUserName))
			{
				mMemberDict.Remove(userId);
				mMemberList.Remove(userId);

				OnLeaveMember(userId, validUserName);
			}
		}

		public void SendChatMessage(Guid userId, string userName, string message)
		{
			ChatMessageRequest.Send(userId, userName, channelId, message);
		}

		public virtual void AddMessage(Guid userId, string userName, string message)
		{
			// Messages without a user name skip member tracking but can still reach the console.
			if (!string.IsNullOrEmpty(userName))
				CheckMember(userId, userName);

			if (!string.IsNullOrEmpty(message))
				messageList.Add(message);

			if (!string.IsNullOrEmpty(consoleName) && ConsoleManager.instance)
				AddConsoleItem(userId, userName, message);
		}

		protected virtual IConsoleItem MakeConsoleItem(Guid userId, string userName, string message)
		{
			string messageContext = message;

			// Picks the localized format by whether a user name exists; if the matching format is
			// empty, the raw message is used unchanged.
			if (string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(messageWIthoutUserName))
				messageContext = LocalizationManager.instance.Format(messageWIthoutUserName, message);
			else if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(messageWIthUserName))
				messageContext = LocalizationManager.instance.Format(messageWIthUserName, userName, message);

			ConsoleItemText consoleItem = ObjectPoolManager.New<ConsoleItemText>();
			consoleItem.text = messageContext;

			return consoleItem;
		}

		IConsoleItem AddConsoleItem(Guid userId, string userName, string message)
		{

			return AddConsoleItem(userId, userName, message, consoleName);
		}

		public virtual IConsoleItem AddConsoleItem(Guid userId, string userName, string message, params string[] consoleNames)
		{
			IConsoleItem consoleItem = MakeConsoleItem(userId, userName, message);

			if (consoleItem != null)
				ConsoleManager.instance.AddConsoleItem(consoleItem, consoleNames);

			return consoleItem;
		}
	}
}
