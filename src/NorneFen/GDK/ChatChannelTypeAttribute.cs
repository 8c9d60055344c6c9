/*
 * Key-selection attribute whose choices come from ChatManager.GetChannelTypes.
 */
using UnityEngine;

namespace NorneFen.GDK
{
	public class ChatChannelTypeAttribute : KeySelectionAttribute
	{
	    public ChatChannelTypeAttribute() : base(typeof(ChatManager), "GetChannelTypes", false, true) { }
	}
}
