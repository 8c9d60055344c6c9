/*
 * Declares a manager that creates, finds, adds and removes template instances of instanceType. It
 * exposes all instances and their ids as lists, along with the network branches it uses.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen.Network;

namespace NorneFen
{
    //============================================================
    public interface ITemplateInstanceManagerBase
    {
        /// <summary>
        /// A settable list of branches sits beside a single get-only networkBranch.
        /// </summary>
        List<NetworkDataContainerBranchAttribute> networkBranches { get; set; }
        NetworkDataContainerBranchAttribute networkBranch { get; }
        ITemplateManager templateManager { get; }
        Type instanceType { get; }
        bool allowTemplateId { get; }
        List<Guid> allInstanceIds { get; }
        List<ITemplateInstanceBase> allInstances { get; }

        /// <summary>
        /// The caller supplies the instance Guid along with the template Guid.
        /// </summary>
        ITemplateInstanceBase _CreateInstance(Guid templateId, Guid instanceId);
        ITemplateInstanceBase _GetInstance(Guid instanceId);
        bool AddInstance(ITemplateInstanceBase inst);
        void RemoveInstance(ITemplateInstanceBase inst, bool destroy);
        void ClearInstance();
    }
}
