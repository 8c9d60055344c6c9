/*
 * A component that is both a template and an instance of itself, so one type T fills both roles
 * for TemplateAndInstanceManager. Besides the template id and name logic, it holds an instance id
 * and a lazily resolved template reference. It also carries network save, load and delete hooks
 * with their status, and it adds values to system logs. Most network and logging work goes to
 * extension helpers such as TemplateInstanceExtension. This class supplies the ids and names plus
 * empty virtual hooks for subclasses to override.
 */
using System;
using System.Collections.Generic;
using NorneFen.Network;
using UnityEngine;
using NorneFen.Util;

namespace NorneFen {
    public abstract class TemplateAndInstance<T> : DataContainer, ITemplate<T>, ITemplateInstance<T>, INetworkDataContainer, INetworkSystemLogger where T:Component, ITemplate<T>, ITemplateInstance<T> {
        [DisplayData]
        public bool displayData;
        [Localization] [SerializeField]
        public string _templateName;
        public T _origin;
        [SerializeField]
        [Guid] string _templateId = Guid.NewGuid().ToString();
        Guid _instanceId;
        [DisplayMember("instanceId")]
        public bool displayInstanceId;

        Guid mTemplateId = Guid.Empty;
        T mTemplate;
        
        [EditorButton("EditorSaveNetworkData")]
        public bool editorSaveNetworkData;
        [EditorButton("EditorDeleteNetworkData")]
        public bool editorDeleteNetworkData;

        EventDelegates1<ITemplateInstanceBase> mOnRemovedInstance = new EventDelegates1<ITemplateInstanceBase>();
        
        [DataObservable]
        public string prefabName {
            get { return name; }
            set {}
        }
        public virtual Guid templateId {
            get {
                // Same caching as Template: in the editor the id is parsed on each read; while
                // playing, it is cached after the first parse.
                if (!Application.isPlaying)
                    return new Guid(_templateId);
                if (mTemplateId == Guid.Empty)
                    mTemplateId = new Guid(_templateId);
                return mTemplateId;
            }
            set {
                // Unlike Template, the current value is checked against the serialized string
                // rather than the cache. Empty ids are ignored; while playing, a change is refused
                // and logged together with the instance id.
                if (value == Guid.Empty || _templateId == value.ToString()) return;
                if (Application.isPlaying) {
                    var template = templateManager != null ? templateManager._GetTemplate(value) : null;
                    LogMon.LogError("TemplateAndInstance.set_templateId error : instanceId (" + instanceId + "), can't change templateId (" + _templateId + "(" + templateName + ")) =>"
                                    + value + "(" + (template != null?template.templateName:"null") + ")) when playing !!!", null); 
                    return;
                }
                mTemplateId = value;
                _templateId = value.ToString();
            }
        }
        [DataObservable]
        public virtual string templateName {
            get { return string.IsNullOrEmpty(_templateName)?prefabName:_templateName; }
            set { _templateName = value; }
        }

        public T origin { get { return _origin; } set { _origin = value; } }

        public virtual ITemplateManager templateManager { get { return TemplateAndInstanceManager<T>.instance; } }

        /// <summary>
        /// Changes go through the _ChangedInstanceId helper, which gets the new value and the
        /// backing field by reference.
        /// </summary>
        public virtual Guid instanceId { get { return _instanceId; } set { this._ChangedInstanceId(value, ref _instanceId); } }

        public GuidList idPair {
            // The order is instance id first, template id second; the setter reads guid1 and guid2
            // in that same order.
            get { return new GuidList(new Guid[] { instanceId, templateId }); }
            set { instanceId = value.guid1; templateId = value.guid2; }
        }

        public bool addedToManager { get; set; }
        public virtual bool useSystemLog { get { return this.UseSystemLog(); } }
        [NonSerialized] NetworkSystemLogs mSystemLogs = new NetworkSystemLogs();
        public NetworkSystemLogs systemLogs { get { return mSystemLogs; } }

        public Guid serverUserId { get; set; }
        
        /// <summary>
        /// Reading returns the login user's id, which is empty here because loginUser returns null;
        /// writing stores the value in serverUserId instead.
        /// </summary>
        public virtual Guid userId { get { return loginUser == null ? Guid.Empty : loginUser.userId; } set { serverUserId = value; } }
        public virtual bool isLoadingLinkedNetworkData { get { return false; }}
        public virtual Dictionary<string, ITemplateInstanceSubData> subDataDict { get; set; }
        public virtual List<ITemplateInstanceSubData> subDataList { get; set; }
        public virtual ITemplateInstanceManagerBase instanceManager { get { return TemplateAndInstanceManager<T>.instance; } }

        public virtual string debugInfo { get { return this.DebugInfo(); } }

        [DataObservable]
        public T template {
            get {
                // The cached template is looked up again when it is missing or destroyed, or when
                // its id no longer matches templateId, so a change of templateId is picked up on
                // the next read.
                if (!mTemplate || ((ITemplateBase)mTemplate).templateId != templateId) {
                    mTemplate = TemplateAndInstanceManager<T>.instance.GetTemplate(templateId);
                }
                return mTemplate;
            }
            set {
                // On a change, the instance takes the new template's id and name.
                if (this.CheckUpdateData(ref mTemplate, value)) {
                    templateId = mTemplate ? ((ITemplateBase)mTemplate).templateId : Guid.Empty;
                    templateName = mTemplate ? ((ITemplateBase)mTemplate).templateName : string.Empty;
                }
            }
        }

        public EventDelegates1<ITemplateInstanceBase> onRemovedInstance { get { return mOnRemovedInstance; } }

        public virtual void OnCreatedInstance() {}

        public virtual void OnRemovedInstance() {
            // The event is raised with this object cast to T.
            onRemovedInstance.Invoke(this as T);
        }

        public virtual void OnReceiveSubData(ITemplateInstanceSubData subData, string error) {}

        protected virtual void OnDestroy() {
            // Nothing is done while the app is quitting; otherwise a set instance id is cleared
            // through the instanceId setter.
            if (AppManager.isQuitting) return;
            if (instanceId != Guid.Empty) {
                instanceId = Guid.Empty;
            }
        }

        public virtual LoginUser loginUser { get { return null; } }

        [SerializeField]
        NetworkDataStatus mNetworkDataStatus = new NetworkDataStatus();
        public NetworkDataStatus networkDataStatus { get { return mNetworkDataStatus; } }
        public bool isDestroyedNetworkDataContainer { get { return this.IsDestroyedTemplateInstance(); } }
        
        public virtual bool ignoreNetworkSave { get { return false; } }
        

        public virtual void OnPreSend(RequestPacket request) {}
        public virtual void OnPostSend(RequestPacket request) {}

        public virtual void OnPreReceive(ResponsePacket response) {}
        public virtual void OnPostReceive(ResponsePacket response) {}

        public virtual void OnRequestDeleteNetworkData(RequestPacket request) {}

        public virtual void OnReceiveDeleteNetworkData(ResponsePacket response) {}

        public virtual void OnSavedNetworkData(ResponsePacket response) {}

        public bool SaveNetworkData(bool force = false) {
            // Saving and loading are delegated to TemplateInstanceExtension, with force and the
            // response callbacks passed through unchanged.
            return TemplateInstanceExtension.SaveNetworkData(this, force);
        }

        public bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses) {
            return TemplateInstanceExtension.LoadNetworkData(this, onResponses);
        }

        public void EditorSaveNetworkData() {
            // Calls SaveNetworkData with force set to true.
            this.SaveNetworkData(true);
        }

        public void EditorDeleteNetworkData() {
            // Deletes through TemplateInstanceExtension with the Information log level and the
            // string "Editor".
            TemplateInstanceExtension.DeleteNetworkData(this, true, null, NetworkSystemLogLevel.Information, "Editor", string.Empty, new string[0]);
        }

        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key) {
            // The instance id is logged only once the object is in its manager and has a non-empty
            // id; the template id and name are always logged. Example: key "Item" gives
            // "Item.InstanceId", "Item.TemplateId" and "Item.TemplateName".
            if (addedToManager && instanceId != Guid.Empty)
                systemLog.AddLogValue(key + ".InstanceId", instanceId.ToString());
            systemLog.AddLogValue(key+".TemplateId", templateId.ToString());
            systemLog.AddLogValue(key+".TemplateName", templateName);
        }


        /// <summary>
        /// Explicit implementations give both base interfaces the component's own gameObject.
        /// </summary>
        GameObject ITemplateBase.gameObject { get { return this.gameObject; } }
        GameObject ITemplateInstanceBase.gameObject { get { return this.gameObject; } }
    }

}
