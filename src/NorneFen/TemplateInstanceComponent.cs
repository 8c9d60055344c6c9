/*
 * Component form of a template instance: it carries the same template reference, id, owner and
 * network members as the plain-object TemplateInstance, but derives from DataContainer and exposes
 * its own GameObject. Because it lives on a GameObject, it adds inspector buttons for saving or
 * deleting its network data, and an OnDestroy that clears the instance id. Template lookups go
 * through the TemplateInstanceManager<T, I> singleton. Id changes, saving, loading, deleting and
 * the system-log decision go through TemplateInstanceExtension.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using NorneFen.Network;

namespace NorneFen
{
    public abstract class TemplateInstanceComponent<T, I> :
        DataContainer,
        ITemplateInstance<T>
        where T : UnityEngine.Component, ITemplate<T>
        where I : class, ITemplateInstance<T>
    {
        //===================================
        // Template.
        //-----------------------------------
        [DisplayData]
        public bool displayData;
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
        [EditorButton("SaveNetworkData", "", "", false, 0f, true, true)]
        public bool saveNetworkData;
        /// <summary>
        /// These bool fields only carry EditorButton attributes naming SaveNetworkData and
        /// EditorDeleteNetworkData; this class never reads their values.
        /// </summary>
        [EditorButton("EditorDeleteNetworkData", "", "", false, 0f, true, true)]
        public bool editorDeleteNetworkData;
        /// <summary>
        /// OnRemovedInstance invokes these listeners with this component.
        /// </summary>
        private EventDelegates1<ITemplateInstanceBase> mOnRemovedInstance = new EventDelegates1<ITemplateInstanceBase>();
        private NetworkSystemLogs mSystemLogs = new NetworkSystemLogs();
        public EventDelegates1<ITemplateInstanceBase> onRemovedInstance
        {
            get { return mOnRemovedInstance; }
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
            // Unity's bool conversion is false for a null or destroyed template, so either gives
            // Guid.Empty.
            get { return _template ? _template.templateId : Guid.Empty; }
            // The id is resolved by the manager singleton's GetTemplate, and the result goes
            // through the template setter.
            set { template = TemplateInstanceManager<T, I>.instance.GetTemplate(value); }
        }
        public string templateName
        {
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
            // guid1 is the instance id and guid2 the template id; the instance id is set first.
            set { instanceId = value.guid1; templateId = value.guid2; }
        }
        public bool addedToManager { get; set; }

        //===================================
        // Owner.
        //-----------------------------------
        public Guid serverUserId { get; set; }
        public virtual Guid userId
        {
            // loginUser returns null unless overridden, so this gives Guid.Empty by default. The
            // setter stores serverUserId and does not change what the getter reads.
            get { return (loginUser == null) ? Guid.Empty : loginUser.userId; }
            set { serverUserId = value; }
        }

        //===================================
        // Network.
        //-----------------------------------
        public virtual bool useSystemLog
        {
            get
            {
                return TemplateInstanceExtension.UseSystemLog(this);
            }
        }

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

        protected virtual void OnDestroy()
        {
            // During application quit the id is left as it is. Otherwise a set id is reset to
            // Guid.Empty through the instanceId setter, so the change goes through
            // _ChangedInstanceId like any other.
            if (AppManager.isQuitting) return;
            //-------------------------------
            if (instanceId != Guid.Empty)
            {
                instanceId = Guid.Empty;
            }
        }

        //===================================
        // Owner.
        //-----------------------------------
        public virtual LoginUser loginUser
        {
            get { return null; }
        }

        //===================================
        // Network.
        //-----------------------------------
        [SerializeField]
        private NetworkDataStatus mNetworkDataStatus = new NetworkDataStatus();
        /// <summary>
        /// The serialized status object is created with the component and never reassigned in this
        /// class.
        /// </summary>
        public NetworkDataStatus networkDataStatus
        {
            get { return mNetworkDataStatus; }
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

        public void EditorDeleteNetworkData()
        {
            // Deletes this component's network data through TemplateInstanceExtension, passing
            // "Editor" and an empty string array; the EditorButton on editorDeleteNetworkData
            // names this method.
            TemplateInstanceExtension.DeleteNetworkData(this, true, null, NetworkSystemLogLevel.Information, "Editor", string.Empty, new string[0]);
        }

        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            // The instance id is logged only after the component is added to a manager and has a
            // non-empty id; the template id and name are always logged under key plus
            // ".TemplateId" and ".TemplateName".
            if (addedToManager && instanceId != Guid.Empty)
            {
                systemLog.AddLogValue(key + ".InstanceId", instanceId.ToString());
            }
            systemLog.AddLogValue(key + ".TemplateId", templateId.ToString());
            systemLog.AddLogValue(key + ".TemplateName", templateName);
        }

        //===============================================
        // ITemplateInstanceBase member function.
        //===============================================
        UnityEngine.GameObject ITemplateInstanceBase.gameObject
        {
            // This explicit implementation returns the component's own GameObject from the base
            // class, where TemplateInstance returns null.
            get { return base.gameObject; }
        }
    }
}
