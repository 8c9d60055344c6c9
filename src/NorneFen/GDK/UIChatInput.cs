/*
 * Chat input box bound to a user and a channel. InputMessage forwards the input field text to
 * ChatManager. Setting userId or channelId raises the matching change event with the old value
 * when CheckUpdateData reports a change.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace NorneFen.GDK
{
	public class UIChatInput : DataContainer
	{
		public InputField inputField;

		Guid mUserId;
		int mChannelId;

		public EventDelegates2<UIChatInput, Guid> onChangeUser = new EventDelegates2<UIChatInput, Guid>();
		public EventDelegates2<UIChatInput, int> onChangeChannelId = new EventDelegates2<UIChatInput, int>();

		public Guid userId
		{
			set
			{
				Guid oldUserId = userId;

				// Passes an empty data key, unlike channelId, which publishes under "channelId".
				if (this.CheckUpdateData(string.Empty, ref mUserId, value))
					onChangeUser.Invoke(this, oldUserId);
			}

			get { return mUserId; }
		}

		[DataObservable]
		public int channelId
		{
			set
			{
				int oldChannelId = channelId;

				if (this.CheckUpdateData("channelId", ref mChannelId, value))
					onChangeChannelId.Invoke(this, oldChannelId);
			}

			get { return mChannelId; }
		}

		[DataFunction]
		public void InputMessage()
		{
			if (!inputField)
			{
				LogMon.LogError("UIChatInput.InputMessage() error : UIChatInput (" + UnityUtil.GetHierarchyPath(transform) + "), no inputField !!!");
				return;
			}

			// Empty input is ignored, and the user name passed on is always empty.
			if (string.IsNullOrEmpty(inputField.text))
				return;

			ChatManager.instance.OnInputChatMessage(channelId, userId, string.Empty, inputField.text);
		}
	}
}
