/*
 * Two namespace blocks add an update-result enum numbered 0 to 2 and packet data keys numbered 1
 * to 4.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.Network
{
	public enum TInstanceUpdateResult
	{
		Success,
		NotUnique,
		NotAllowed,
	}
}

namespace NorneFen.Network
{
	public enum TInstancePacketNetworkData
	{
		TemplateType = 1,
		InstanceIds = 2,
		LogIds = 3,
		Result = 4,
	}
}
