/*
 * Holds a template instance as a plain object rather than a Unity component: a serialized
 * reference to its template, its own instance id and owner ids, and network status and log
 * objects. Templates are resolved through the TemplateInstanceManager<T, I> singleton, and id
 * changes, saving, loading, destruction checks and the system-log decision are handed to
 * TemplateInstanceExtension. The empty virtual On... methods are hooks for subclasses;
 * OnRemovedInstance alone has base behaviour and raises onRemovedInstance. With no GameObject of
 * its own, gameObject and loginUser return null unless overridden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using NorneFen.Network;

namespace NorneFen
{
    public abstract class TemplateInstance<T, I> :
        IDataContainer,
        ITemplateInstance<T>
        where T : UnityEngine.Component, ITemplate<T>
        where I : class, ITemplateInstance<T>
    {
        //===================================
        // Template.
        //-----------------------------------
        [SerializeField]
        private T _template;

        //===================================
        // Instance.
        //-----------------------------------
        private Guid _instanceId;
        [DisplayMember("instanceId")]
        public bool displayInstanceId;

        //===================================
        // Network.
        //-----------------------------------
        private EventDelegates1<ITemplateInstanceBase> mOnRemovedInstance = new EventDelegates1<ITemplateInstanceBase>();
        [SerializeField]
        private NetworkDataStatus mNetworkDataStatus = new NetworkDataStatus();
        private NetworkSystemLogs mSystemLogs = new NetworkSystemLogs();
        /// <summary>
        /// Listeners receive this instance when OnRemovedInstance runs; an override that skips
        /// base.OnRemovedInstance() stops them being called.
        /// </summary>
        public EventDelegates1<ITemplateInstanceBase> onRemovedInstance
        {
            get { return mOnRemovedInstance; }
        }
        public virtual UnityEngine.GameObject gameObject
        {
            get { return null; }
        }

        //===================================
        // Template.
        //-----------------------------------
        [DataObservable]
        public T template
        {
            get { return _template; }
            // Assigns through CheckUpdateData under the name "template" instead of writing the
            // field directly, matching the DataObservable mark.
            set { this.CheckUpdateData("template", ref _template, value); }
        }
        public virtual Guid templateId
        {
            // Unity's implicit bool on a Component is false both for null and for a destroyed
            // object, so a destroyed template gives Guid.Empty.
            get { return _template ? _template.templateId : Guid.Empty; }
            // The id is resolved by the manager singleton's GetTemplate, and whatever comes back
            // goes through the template setter.
            set { template = TemplateInstanceManager<T, I>.instance.GetTemplate(value); }
        }
        public string templateName
        {
            // Unity's == null is also true for destroyed components, so the name is empty then
            // too.
            get { return (_template == null) ? string.Empty : _template.templateName; }
        }

        //===================================
        // Instance.
        //-----------------------------------
        public virtual Guid instanceId
        {
            get { return _instanceId; }
            set
            {
                // The backing field is passed by ref to
                // TemplateInstanceExtension._ChangedInstanceId rather than set here.
                TemplateInstanceExtension._ChangedInstanceId(this, value, ref _instanceId);
            }
        }
        public GuidList idPair
        {
            get { return new GuidList(instanceId, templateId); }
            // guid1 is the instance id and guid2 the template id, as in the getter; the instance
            // id is set first.
            set { instanceId = value.guid1; templateId = value.guid2; }
        }
        public bool addedToManager { get; set; }

        //===================================
        // Owner.
        //-----------------------------------
        public virtual LoginUser loginUser
        {
            get { return null; }
        }

        //===================================
        // Owner.
        //-----------------------------------
        public Guid serverUserId { get; set; }
        /// <summary>
        /// The getter reads loginUser, which is null here, so it gives Guid.Empty until a subclass
        /// overrides loginUser. The setter writes serverUserId instead, so a value that is set is
        /// not what a later get returns.
        /// </summary>
        public virtual Guid userId
        {
            get { return (loginUser == null) ? Guid.Empty : loginUser.userId; }
            set { serverUserId = value; }
        }

        //===================================
        // Network.
        //-----------------------------------
        public bool isDestroyedNetworkDataContainer
        {
            get
            {
                return TemplateInstanceExtension.IsDestroyedTemplateInstance(this);
            }
        }

        public virtual bool ignoreNetworkSave
        {
            get { return false; }
        }

        public NetworkDataStatus networkDataStatus
        {
            get { return mNetworkDataStatus; }
        }

        public virtual bool useSystemLog
        {
            get
            {
                return TemplateInstanceExtension.UseSystemLog(this);
            }
        }

        public NetworkSystemLogs systemLogs
        {
            get { return mSystemLogs; }
        }

        //===================================
        // Network Sub Data
        //-----------------------------------

        public virtual bool isLoadingLinkedNetworkData
        {
            get { return false; }
        }
        public virtual Dictionary<string, ITemplateInstanceSubData> subDataDict { get; set; }
        public virtual List<ITemplateInstanceSubData> subDataList { get; set; }

        //===================================
        // Template.
        //-----------------------------------
        public virtual ITemplateInstanceManagerBase instanceManager
        {
            get { return TemplateInstanceManager<T, I>.instance; }
        }
        public virtual string debugInfo
        {
            get { return this.DebugInfo(); }
        }

        //===================================
        // Event.
        //-----------------------------------
        public virtual void OnCreatedInstance()
        {
        }
        public virtual void OnRemovedInstance()
        {
            onRemovedInstance.Invoke(this);
        }

        //===================================
        // Event Sub Data
        //-----------------------------------
        public virtual void OnReceiveSubData(ITemplateInstanceSubData subData, string error)
        {
        }

        //===================================
        // Event Network
        //-----------------------------------
        public virtual void OnPreSend(RequestPacket request)
        {
        }
        public virtual void OnPostSend(RequestPacket request)
        {
        }
        public virtual void OnPreReceive(ResponsePacket response)
        {
        }
        public virtual void OnPostReceive(ResponsePacket response)
        {
        }
        public virtual void OnRequestDeleteNetworkData(RequestPacket request)
        {
        }
        public virtual void OnReceiveDeleteNetworkData(ResponsePacket response)
        {
        }
        public virtual void OnSavedNetworkData(ResponsePacket response)
        {
        }

        public bool SaveNetworkData(bool force = false)
        {
            return TemplateInstanceExtension.SaveNetworkData(this, force);
        }

        public bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses)
        {
            return TemplateInstanceExtension.LoadNetworkData(this, onResponses);
        }

        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            // The instance id is logged only after the instance is added to a manager and has a
            // non-empty id; the template id and name are always logged. E.g. key "item" gives
            // "item.InstanceId", "item.TemplateId" and "item.TemplateName"; with no template, the
            // id is Guid.Empty's text and the name is empty.
            if (addedToManager && instanceId != Guid.Empty)
            {
                systemLog.AddLogValue(key + ".InstanceId", instanceId.ToString());
            }
            systemLog.AddLogValue(key + ".TemplateId", templateId.ToString());
            systemLog.AddLogValue(key + ".TemplateName", templateName);
        }
    }
}
