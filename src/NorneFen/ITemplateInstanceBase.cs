/*
 * Declares a template instance that is both a network data container and a system-log source. It
 * is keyed by instance, template and user Guids, holds sub data both by name and in a list, and
 * links to its instance manager. OnCreatedInstance, OnRemovedInstance and OnReceiveSubData are its
 * notification hooks. IDataContainer is already inherited through INetworkDataContainer, so naming
 * it again changes nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen.Network;

namespace NorneFen
{
    //============================================================
    [NetworkDataContainerAttribute((byte)BasePacketType.TemplateInstance)]
    public interface ITemplateInstanceBase : INetworkDataContainer, INetworkSystemLogger, IDataContainer
    {
        EventDelegates1<ITemplateInstanceBase> onRemovedInstance { get; }
        GameObject gameObject { get; }
        /// <summary>
        /// Each NetworkData mark passes an id from TemplateInstanceNetworkData cast to byte, then
        /// three bools and a list of names.
        /// </summary>
        [DataObservable]
        [NetworkData((byte)TemplateInstanceNetworkData.InstanceId, false, true, false, new string[] { })]
        Guid instanceId { get; set; }
        [NetworkData((byte)TemplateInstanceNetworkData.TemplateId, false, true, false, new string[] { })]
        Guid templateId { get; set; }
        /// <summary>
        /// Here templateName has only a getter, while the one on ITemplateBase also has a setter.
        /// </summary>
        string templateName { get; }
        GuidList idPair { get; set; }
        bool addedToManager { get; set; }
        /// <summary>
        /// serverUserId has no NetworkData mark, unlike userId below.
        /// </summary>
        Guid serverUserId { get; set; }
        [NetworkData((byte)TemplateInstanceNetworkData.UserId, false, true, false, new string[] { })]
        Guid userId { get; set; }
        bool useSystemLog { get; }
        /// <summary>
        /// Unlike the id fields, this mark sets its first flag to true and lists the names Flush
        /// and SystemLog.
        /// </summary>
        [NetworkData((byte)TemplateInstanceNetworkData.SystemLog, true, true, false, new string[] { "Flush", "SystemLog" })]
        NetworkSystemLogs systemLogs { get; }

        /// <summary>
        /// Both collections can be set on their own, and nothing in the interface keeps them
        /// matching.
        /// </summary>
        Dictionary<string, ITemplateInstanceSubData> subDataDict { get; set; }
        List<ITemplateInstanceSubData> subDataList { get; set; }
        ITemplateInstanceManagerBase instanceManager { get; }

        void OnCreatedInstance();
        void OnRemovedInstance();
        void OnReceiveSubData(ITemplateInstanceSubData subData, string error);
    }
}
