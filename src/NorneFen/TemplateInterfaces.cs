/*
 * Template contracts: a manager that exposes its templates, type names and instance manager, with
 * Guid lookup, generic listing and predicate search. Also defines network keys 11 to 14 and two
 * flag strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	public interface ITemplateManager
	{
		string networkBranchName { get; set; }
		string templateType { get; }
		Type templateDataType { get; }
		bool editorDrawLocalized { get; }
		IList<ITemplateBase> templateList { get; }
		ITemplateInstanceManagerBase instanceManager { get; }

		ITemplateBase _GetTemplate(Guid templateId);

		List<TD> GetTemplates<TD>() where TD : class, ITemplateBase;
		List<TD> FindTemplates<TD>(Predicate<TD> predicate) where TD : class, ITemplateBase;
	}

	/// <summary>
	/// The origin property has the same Component type T that the interface is parameterized by.
	/// </summary>
	public interface ITemplate<T> : ITemplateBase, IDataContainer where T : Component
	{
		T origin { get; set; }
	}

	public enum TemplateInstanceNetworkData
	{
		InstanceId = 11,
		TemplateId = 12,
		UserId = 13,
		SystemLog = 14,
	}
	
	/// <summary>
	/// The flag list in IRawPacketData.UpdatePacket is a List&lt;string&gt;, matching the type of
	/// these constants.
	/// </summary>
	public static class TemplateInstanceFlags
	{
		public const string NETWORK_FLAG_FLUSH = "Flush"; 
		public const string NETWORK_FLAG_SYSTEM_LOG = "SystemLog";
	}
}
