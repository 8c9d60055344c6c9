/*
 * Template-instance contracts: a networked sub-data piece that points back to its instance, and a
 * generic instance bound to a Component template that is itself an ITemplate of the same type.
 */
using System;
using NorneFen.Network;
using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// The attribute carries BasePacketType.TInstanceSubData, which is 207 and so fits a byte
	/// unchanged.
	/// </summary>
	[NetworkDataContainer((byte)BasePacketType.TInstanceSubData)]
	public interface ITemplateInstanceSubData : INetworkDataContainer, INetworkSystemLogger, IDataContainer
	{
		ITemplateInstanceBase templateInstance { get; }
		
		[NetworkData((byte)TISDPacketType.SubDataName)]
		string subDataName { get; set; }
		
		[NetworkData((byte)TISDPacketType.UserId)]
		Guid userId { get; set; }
		
		bool backupWithSystemLog { get; }
		void ClearSubData();
	}

	public interface ITemplateInstance<T> : ITemplateInstanceBase, INetworkDataContainer, INetworkSystemLogger, IDataContainer where T : Component, ITemplate<T>
	{
		T template { get; set; }
	}
	
	public enum TISDPacketType
	{
		SubDataName = TemplateInstanceNetworkData.InstanceId,
		UserId = TemplateInstanceNetworkData.UserId
	}
}
