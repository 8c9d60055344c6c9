/*
 * Connects template prefabs to an editor data sheet, looks templates up by Guid at runtime, syncs
 * template JSON with a server through an admin panel, and feeds grid UIs that list templates and
 * template instances. The extension methods on ITemplateInstanceSubData decide whether a subdata
 * may be loaded from or saved to the network, using its networkDataStatus flags and the state of
 * its owning instance. TemplateManager<T> registers with TemplateGlobalManager in OnPostAwake and
 * builds a Guid dictionary; GetTemplate uses that dictionary only while the application is playing
 * and scans the prefab list otherwise. TemplateNetworkManager parses server JSON into client
 * templates through TemplateGlobalManager.GetTemplate and FromJson. The two Grid subclasses
 * collect entries from one manager, or from every manager found for a type, and rebuild their
 * items after changes once the list is initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NorneFen
{
    /// <summary>
    /// TemplateInstanceSubData의 extension 클래스
    /// </summary>
    public static class TemplateInstanceSubDataExtension
    {
        /// <summary>
        /// Builds a label of the form "TISD (name - instance debugInfo)" and puts "Null_TInstance"
        /// in place of the instance part when there is none, so it can go into error logs even for
        /// a detached subdata.
        /// </summary>
        public static string DebugInfo(this ITemplateInstanceSubData subData)
        {
            return string.Concat("TISD (", subData.subDataName, " - ", subData.templateInstance != null ? subData.templateInstance.debugInfo : "Null_TInstance", ")");
        }
        /// <summary>
        /// A subdata counts as destroyed when it has lost its owning instance or when that instance
        /// is no longer flagged as added to its manager.
        /// </summary>
        public static bool IsDestroyedSubData(this ITemplateInstanceSubData subData)
        {
            if (subData.templateInstance == null || !subData.templateInstance.addedToManager)
                return true;
            return false;
        }

        /// <summary>
        /// Resolves a subdata from three keys through the global instance registry. An empty Guid
        /// or an empty type or name returns null without logging. A missing instance or a missing
        /// subdata name logs an error and returns null.
        /// </summary>
        public static ITemplateInstanceSubData GetSubData(string templateType, Guid instanceId, string subDataName)
        {
            if (instanceId == Guid.Empty || string.IsNullOrEmpty(templateType) || string.IsNullOrEmpty(subDataName))
                return null;
            
            var instance = TemplateGlobalManager.GetInstance(templateType, instanceId);
            if (instance == null)
            {
                LogMon.LogError($"TemplateInstanceSubDstaExtension.GetSubData() error : can't find Instance ({instanceId}), TemplateType ({(string.IsNullOrEmpty(templateType) ? string.Empty : templateType)}) !!!");
                return null;
            }
            if (string.IsNullOrEmpty(subDataName) || !instance.subDataDict.TryGetValue(subDataName, out ITemplateInstanceSubData subData))
            {
                LogMon.LogError($"TemplateInstanceSubDstaExtension.GetSubData() error : can't find subData ({(string.IsNullOrEmpty(subDataName) ? string.Empty : subDataName)}), Instance ({instanceId}), TemplateType ({templateType}) !!!");
                return null;
            }

            return subData;
        }
        /// <summary>
        /// subData를 서버에서 읽어 드리는 Request
        /// </summary>
        /// <param name="onResponse">Response시 호출될 콜백</param>
        public static bool LoadNetworkData(this ITemplateInstanceSubData subData, params Action<Network.RequestPacket, Network.ResponsePacket>[] onResponse)
        {
            if (subData.networkDataStatus.isServerData)
                return false;
            if (subData.templateInstance != null && subData.templateInstance.loginUser != null && 
                subData.templateInstance.loginUser.loadNetworkData)
            {
                Network.TISubDataRequest.Send(subData, onResponse);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 자신의 subData를 서버로 전송
        /// 시간주기 비교로 일정 시간 이내면 저장하지 않는다.
        /// </summary>
        public static bool SaveNetworkData(this ITemplateInstanceSubData subData)
        {
            // Non-forced save, so it is skipped unless the status reports that the save interval
            // has passed.
            return subData.SaveNetworkData(false);
        }
        /// <summary>
        /// The guards run in order: no instance or an empty instance id, then a save already in
        /// flight, then a pending load. Each returns false. Only after these does force or
        /// isTimeToSave decide, and the return value tells whether a save request was sent.
        /// </summary>
        public static bool SaveNetworkData(this ITemplateInstanceSubData subData, bool force)
        {
            bool needSave = false;
            if (subData.templateInstance == null || subData.templateInstance.instanceId == Guid.Empty)
                return false;

            if (subData.networkDataStatus.isSavingData)
                return false;

            // A save attempted while a load is pending is logged as an error. The network flags
            // are cleared and the subdata is removed from the dirty set instead of being sent.
            if (subData.IsLoadingNetworkData())
            {
                LogMon.LogError($"TemplateInstanceSubDataExtension.SaveNetworkData() error : SubData ({subData.debugInfo}) is LoadingNetworkData !!!");
                subData.networkDataStatus.ClearNetworkFlags();
                subData.RemoveFromDirty();

                return false;
            }

            // force skips only the timing check; the in-flight and loading guards above still
            // apply.
            if (force)
                needSave = true;
            // 일정 시간이 지나지 않았으면 서버전송하지 않는다.
            else if (subData.networkDataStatus.isTimeToSave)
                needSave = true;

            if (needSave)
                Network.UpdateTISubDataRequest.Send(subData, false);
            return needSave;
        }
    }


    /// <summary>
    /// Shows a manager's prefabs in the editor data sheet, keyed by the "templateId" field.
    /// _NewContainer returns null and the remove and rebuild hooks do nothing, so templates are not
    /// created or deleted through this sheet.
    /// </summary>
    [Serializable]
    public class TemplateDataSheet<T> : DataSheet<T> where T : Component, ITemplate<T>
    {
        public override Type dataType
        {
            // Returns null when the manager singleton for T does not exist, for example in a scene
            // without that manager.
            get { return TemplateManager<T>.instance ? TemplateManager<T>.instance.templateDataType : null; }
        }
        public override string title
        {
            get { return "Template Editor"; }
        }
        public override string key
        {
            get { return "templateId"; }
        }
        /// <summary>
        /// keyValue has to be a Guid string; the Guid constructor throws FormatException on any
        /// other text.
        /// </summary>
        public override IDataContainer GetItemContainer(string keyValue)
        {
            return TemplateManager<T>.instance ? (IDataContainer)TemplateManager<T>.instance.GetTemplate(new Guid(keyValue)) : null;
        }
        public override void OnChanged() { }
        protected override T _NewContainer(T template)
        {
            return null;
        }
        protected override void _RemoveContainer(T container)
        {
        }
        public override void RebuildDataContainer(IDataContainer container)
        {

        }
        /// <summary>
        /// Refills the containers straight from the manager's prefab list on every build, so the
        /// manager singleton has to exist when this runs.
        /// </summary>
        protected override void _BuildDataContainers()
        {
            dataContainers.Clear();
            foreach (T prefab in TemplateManager<T>.instance.templatePrefabs)
                dataContainers.Add(prefab);
        }
        public override void OnDrawTopMenu()
        {
            base.OnDrawTopMenu();
            if (UnityEngine.GUILayout.Button("Verify TemplateID"))
                VerifyTemplateIds();
        }
        /// <summary>
        /// Walks the containers in order. The first template holding an id keeps it, and each later
        /// duplicate gets a fresh Guid. For example, ids A, A, B become A, new, B. Null entries are
        /// skipped, and the newly generated ids are added to the set as well.
        /// </summary>
        public void VerifyTemplateIds()
        {
            HashSet<Guid> verified = new HashSet<Guid>();
            foreach (ITemplateBase template in dataContainers)
            {
                if (template == null)
                    continue;
                if (verified.Contains(template.templateId))
                {
                    template.templateId = Guid.NewGuid();
                }
                verified.Add(template.templateId);
            }
        }
    }
    /// <summary>
    /// Singleton manager for one template type T. The serialized templatePrefabs list is the source
    /// every lookup reads from, and subclasses supply the templateType string and the data sheet.
    /// </summary>
    public abstract class TemplateManager<T> : ManagerBase<TemplateManager<T>>, ITemplateManager where T : Component, ITemplate<T>
    {
        /// <summary>
        /// Index 0 of this list is what defaultPrefab returns, so the order of the list matters.
        /// </summary>
        [HideInInspector]
        public List<T> templatePrefabs = new List<T>();
        [AdvancedList("templatePrefabs")]
        public bool templatePrefabsList;
        [EditorButton("SetupPrefabs")]
        public bool setupPrefabs;
        [EditorButton("RemoveDuplicateId")]
        public bool removeDuplicateId;

        /// <summary>
        /// Buffer reused by templateList so that no new list is allocated on each read.
        /// </summary>
        List<ITemplateBase> mTemplateList = new List<ITemplateBase>();
        public UnityEngine.Object[] prefabFolders = new UnityEngine.Object[0];
        public string[] excludeRegExps = new string[0];

        /// <summary>
        /// Reads the ManagerBase singleton for this closed generic type, so every T has its own
        /// instance.
        /// </summary>
        public static TemplateManager<T> instance { get { return ManagerBase<TemplateManager<T>>.instance; } }
        public string networkBranchName { get; set; }
        /// <summary>
        /// Subclasses can override this to show the data sheet a type other than the prefab
        /// component itself.
        /// </summary>
        public virtual Type templateDataType { get { return typeof(T); } }
        public virtual bool editorDrawLocalized { get { return true; } }
        public virtual ITemplateInstanceManagerBase instanceManager { get; set; }
        public abstract string templateType { get; }
        [DataObservable]
        public T defaultPrefab
        {
            get
            {
                if (templatePrefabs.Count == 0)
                    return null;
                return templatePrefabs[0];
            }
        }
        public abstract TemplateDataSheet<T> dataSheet { get; }
        /// <summary>
        /// Returns the same list object on every read, cleared and refilled from templatePrefabs. A
        /// reference kept from an earlier read therefore changes when the property is read again,
        /// including while it is being iterated elsewhere.
        /// </summary>
        public virtual IList<ITemplateBase> templateList
        {
            get
            {
                mTemplateList.Clear();
                for (int i = 0; i < templatePrefabs.Count; i++)
                    mTemplateList.Add(templatePrefabs[i]);
                return mTemplateList;
            }
        }
        #region Unity
        /// <summary>
        /// Filled only in OnPostAwake. Prefabs added to templatePrefabs later are not in it, so
        /// GetTemplate cannot find them during play.
        /// </summary>
        Dictionary<Guid, T> mTemplateDict = new Dictionary<Guid, T>();
        /// <summary>
        /// Registers with the global manager first, then indexes the prefabs by templateId. Null
        /// prefabs are skipped. A duplicate id throws and names both prefabs, which stops the
        /// manager from starting with an ambiguous lookup.
        /// </summary>
        public override void OnPostAwake()
        {
            TemplateGlobalManager.AddTemplateManager(this);

            base.OnPostAwake();
            mTemplateDict.Clear();
            for (int n = 0; n < templatePrefabs.Count; n++)
            {
                T prefab = templatePrefabs[n];
                if (!prefab)
                    continue;
                if (mTemplateDict.ContainsKey(prefab.templateId))
                    throw new Exception("TemplateManager.Awake() exception : templateId(" + prefab.templateId + ") is duplicated (" +
                        prefab.templateName + "," + mTemplateDict[prefab.templateId].templateName + ") !!!");
                mTemplateDict.Add(prefab.templateId, prefab);
            }
        }
        /// <summary>
        /// Unregisters so that global lookups stop reaching this manager once it is destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
            TemplateGlobalManager.RemoveTemplateManager(this);
        }
        #endregion
        #region Template
        protected virtual void OnSetupPrefab(T prefab, List<string> prefabRoots)
        { }
        public virtual void SetupPrefabs()
        {
        }
        public void RemoveDuplicateId()
        {

        }
        /// <summary>
        /// Non-generic form of GetTemplate for callers that work through ITemplateManager.
        /// </summary>
        public ITemplateBase _GetTemplate(Guid templateId)
        {
            return GetTemplate(templateId);
        }
        /// <summary>
        /// An empty Guid always yields null. Outside play mode OnPostAwake may not have run, so the
        /// prefab list is scanned linearly. In play mode the dictionary built at startup is used.
        /// </summary>
        public T GetTemplate(Guid id)
        {
            if (id == Guid.Empty)
                return null;
            if (!Application.isPlaying)
            {
                for(int n=0; n<templatePrefabs.Count; n++)
                {
                    T tmpl = templatePrefabs[n];
                    if (tmpl == null)
                        continue;
                    if (tmpl.templateId == id)
                        return tmpl;
                }
                return null;
            }
            if (mTemplateDict.TryGetValue(id, out T template))
                return template;
            return null;
        }
        public List<TD> GetTemplates<TD>() where TD : class, ITemplateBase
        {
            List<TD> temps = new List<TD>();
            GetTemplates(temps);
            return temps;
        }
        /// <summary>
        /// Appends to the caller's list without clearing it. Prefabs that do not cast to TD, null
        /// ones included, are left out.
        /// </summary>
        public void GetTemplates<TD>(List<TD> templates)
            where TD : class, ITemplateBase
        {
            for (int n = 0; n < templatePrefabs.Count; n++)
            {
                T tmpl = templatePrefabs[n];
                TD t = tmpl as TD;
                if (t != null)
                    templates.Add(t);
            }
        }
        /// <summary>
        /// The predicate runs only on entries that cast to TD and has to be non-null.
        /// </summary>
        public List<TD> FindTemplates<TD>(Predicate<TD> predicate)
            where TD : class, ITemplateBase
        {
            List<TD> temps = new List<TD>();
            for (int n = 0; n < templatePrefabs.Count; n++)
            {
                T tmpl = templatePrefabs[n];
                TD t = tmpl as TD;
                if (t != null && predicate(t))
                    temps.Add(t);
            }
            return temps;
        }
        #endregion
    }
    /// <summary>
    /// Admin tool that compares templates held on the server (id to JSON) with a client-side
    /// working list, and sends, applies or clears templates through Network.TemplateRequest.
    /// </summary>
    public class TemplateNetworkManager : ManagerBase<TemplateNetworkManager>
    {
        /// <summary>
        /// Key is the template Guid as a string; value is the template JSON as received.
        /// </summary>
        public Dictionary<string, string> serverTemplateDict = new Dictionary<string, string>();
        public List<string> selectedServerTemplates = new List<string>();
        /// <summary>
        /// Working set of templates that "Send To Server" uploads; SetTemplateDict and the admin
        /// Add/Remove/edit actions fill it.
        /// </summary>
        public List<ITemplateBase> clientTemplateList = new List<ITemplateBase>();
        /// <summary>
        /// Selection sets handed to each template's DrawAdminLabel and DrawAdmin; they hold no ids
        /// of their own.
        /// </summary>
        public HashSet<object> selectedClientTemplate = new HashSet<object>();
        public HashSet<object> selectedSelectionTemplate = new HashSet<object>();
        public bool showServerTemplate = true;
        public bool showClientTemplate = true;
        public bool showSelection = true;
        public override bool hasAdminContent { get { return true; } }
        [EditorButton("TestClientToJson")]
        public bool testClientToJson;
        [EditorButton("TestJsonToServer")]
        public bool testJsonToServer;
        [EditorButton("TestClientToServer")]
        public bool testClientToServer;
        public string openedServerTemplate { get; protected set; }
        public ITemplateManager selectedSelectionManager { get; protected set; }

        /// <summary>
        /// Staging dictionary that TestClientToJson fills and TestJsonToServer passes to
        /// SetTemplateDict.
        /// </summary>
        Dictionary<string, object> mTemplateJsonDict = new Dictionary<string, object>();
        /// <summary>
        /// Serializes each client template keyed by its id string. Two entries with the same id
        /// make Dictionary.Add throw.
        /// </summary>
        public void TestClientToJson()
        {
            mTemplateJsonDict.Clear();
            foreach(var t in clientTemplateList)
            {
                mTemplateJsonDict.Add(t.templateId.ToString(), t.ToJson());
            }
        }
        public void TestJsonToServer()
        {
            SetTemplateDict(mTemplateJsonDict);
        }
        /// <summary>
        /// Round trip without a server: client templates go to JSON and are then applied back as if
        /// the server had sent them.
        /// </summary>
        public void TestClientToServer()
        {
            TestClientToJson();
            TestJsonToServer();
        }
        /// <summary>
        /// Replaces both the server view and the client list. Entries whose value gives empty text
        /// are skipped. The key goes into serverTemplateDict before parsing, so it stays listed
        /// even when the Guid is invalid or no template matches. A found template joins the client
        /// list before FromJson runs, so it remains there if that call throws. Each failing entry
        /// is logged and the loop goes on.
        /// </summary>
        public void SetTemplateDict(Dictionary<string, object> dict)
        {
            serverTemplateDict.Clear();
            clientTemplateList.Clear();
            foreach (var kvp in dict)
            {
                var json = kvp.Value.ToString();
                if (string.IsNullOrEmpty(json))
                    continue;
                serverTemplateDict.Add(kvp.Key, json);
                try
                {
                    var templateId = new Guid(kvp.Key);
                    var template = TemplateGlobalManager.GetTemplate(templateId);
                    if (template == null)
                    {
                        LogMon.LogWarning("TemplateNetworkManager.SetTemplateDict() warning : can't find Template Id (" + templateId + "), Json (" + json + ") !!!");
                        continue;
                    }
                    if (debug)
                        LogMon.Log("TemplateNetworkManager.SetTemplateDict() : Key (" + templateId + ") !!!\n" + json);
                    clientTemplateList.Add(template);
                    template.FromJson(json);
                }
                catch(Exception e)
                {
                    LogMon.LogException(e);
                    LogMon.LogError("TemplateResponse.OnPostReceive() error : TemplateId (" + kvp.Key + "), Json (" + json + ") !!!");
                }
            }
        }
        /// <summary>
        /// Each toggle shows its label in upper case while its section is on and in lower case
        /// while it is off; a click flips the flag.
        /// </summary>
        public override void OnDrawAdminHeader()
        {
            base.OnDrawAdminHeader();
            UnityGUI.BeginHorizontal();
            if(showServerTemplate)
            {
                if (UnityGUI.Button("SERVER"))
                    showServerTemplate = false;
            }
            else
            {
                if (UnityGUI.Button("server"))
                    showServerTemplate = true;
            }
            if(showClientTemplate)
            {
                if (UnityGUI.Button("CLIENT"))
                    showClientTemplate = false;
            }
            else
            {
                if (UnityGUI.Button("client"))
                    showClientTemplate = true;
            }
            if (showSelection)
            {
                if (UnityGUI.Button("SELECTION"))
                    showSelection = false;
            }
            else
            {
                if (UnityGUI.Button("selection"))
                    showSelection = true;
            }
            UnityGUI.EndHorizontal();
        }
        public override void OnDrawAdmin()
        {
            base.OnDrawAdmin();
            DrawAdminServer();
            DrawAdminClient();
            DrawAdminSelection();
        }
        /// <summary>
        /// One row per server entry, with a selection toggle and an Open/Close button.
        /// openedServerTemplate holds a single key, so opening one entry closes any other, and the
        /// raw JSON of the open entry is drawn below its row. A key that is not a valid Guid throws
        /// inside the try and is shown as an "Exception" label in the row.
        /// </summary>
        protected virtual void DrawAdminServer()
        {
            UnityGUI.Label("========== Server ==========", string.Empty);
            foreach (var kvp in serverTemplateDict)
            {
                UnityGUI.BeginHorizontal();
                try
                {
                    var tmpl = TemplateGlobalManager.GetTemplate(new Guid(kvp.Key));
                    var selected = selectedServerTemplates.Contains(kvp.Key);
                    if (tmpl == null)
                        UnityGUI.Label(kvp.Key, "Not Found");
                    else
                    {
                        var check = UnityGUI.Toggle(tmpl.templateName + "(" + (tmpl.templateManager != null ? tmpl.templateManager.templateType : string.Empty) + ")", selected);
                        if (check && !selected)
                            selectedServerTemplates.Add(kvp.Key);
                        else if (!check && selected)
                            selectedServerTemplates.Remove(kvp.Key);
                    }
                }
                catch (System.Exception e)
                {
                    UnityGUI.Label("Exception", e.ToString());
                }
                if (openedServerTemplate == kvp.Key)
                {
                    if (UnityGUI.Button("Close"))
                        openedServerTemplate = string.Empty;
                }
                else
                {
                    if (UnityGUI.Button("Open"))
                        openedServerTemplate = kvp.Key;
                }
                UnityGUI.EndHorizontal();
                if (openedServerTemplate == kvp.Key)
                    UnityGUI.Label(kvp.Value, string.Empty);
            }
            // Sends a clear request for the selected keys only, then empties the selection
            // whatever the response.
            if (UnityGUI.Button("Remove From Server"))
            {
                Network.TemplateRequest.SendClear(selectedServerTemplates);
                selectedServerTemplates.Clear();
            }
        }
        /// <summary>
        /// Lists the working set. "Send To Server" uploads the whole clientTemplateList, not just
        /// the selected entries.
        /// </summary>
        protected virtual void DrawAdminClient()
        {
            UnityGUI.Label("========== Client ==========", string.Empty);
            for (int n = 0; n < clientTemplateList.Count; n++)
            {
                var tmpl = clientTemplateList[n];
                DrawAdminTemplate(tmpl, selectedClientTemplate);
            }
            if (UnityGUI.Button("Send To Server"))
            {
                Network.TemplateRequest.Send(clientTemplateList);
            }
        }
        /// <summary>
        /// Only one manager is expanded at a time. Clicking its header again sets the selection to
        /// null and collapses it, and only the expanded manager's templates are drawn.
        /// </summary>
        protected virtual void DrawAdminSelection()
        {
            UnityGUI.Label("========== Managers ==========", string.Empty);
            foreach (var m in TemplateGlobalManager.templateManagerList)
            {
                if (selectedSelectionManager == m)
                {
                    if (UnityGUI.Button("=== " + m.templateType + " ==="))
                        selectedSelectionManager = null;
                }
                else
                {
                    if (UnityGUI.Button("=== " + m.templateType + " ==="))
                        selectedSelectionManager = m;
                }
                if (selectedSelectionManager != m)
                    continue;
                foreach(var tmpl in m.templateList)
                {
                    DrawAdminTemplate(tmpl, selectedSelectionTemplate);
                }
            }
        }
        /// <summary>
        /// Add/Remove toggles the template's membership in the client list. When its details are
        /// open and DrawAdmin reports an edit, the template is added to the client list if it is
        /// not already there, so the edited template is part of the next "Send To Server".
        /// </summary>
        protected virtual void DrawAdminTemplate(ITemplateBase template, HashSet<object> selected)
        {
            UnityGUI.BeginHorizontal();
            var opened = template.DrawAdminLabel(template.templateName, selected);
            var added = clientTemplateList.Contains(template);
            if (added && UnityGUI.Button("Remove"))
            {
                added = false;
                clientTemplateList.Remove(template);

            }
            else if (!added && UnityGUI.Button("Add"))
            {
                added = true;
                clientTemplateList.Add(template);
            }
            UnityGUI.EndHorizontal();
            if (opened)
            {
                bool changed = false;
                if (template.DrawAdmin(selected, editable: true))
                    changed = true;
                if (changed && !added)
                    clientTemplateList.Add(template);
            }

        }
    }
    #region UI
    /// <summary>
    /// Grid of template instances that supports paging and a single selected instance, and raises
    /// events on item clicks and on selection changes.
    /// </summary>
    [AddComponentMenu("NorneFen/NorneFen.GDK.UITemplateInstanceList")]
    public class UITemplateInstanceList : NorneFen.Grid.Grid
    {
        /// <summary>
        /// If this object implements ITemplateInstanceManagerBase it is the only source SetupList
        /// uses; otherwise the managers are found by instanceType.
        /// </summary>
        public Manager instanceManager;
        public Type instanceType;
        [DataObservable]
        public ITemplateInstanceBase selectedInstance
        {
            get { return mSelectedInstance; }
            // Setting the current value again does nothing. A new non-null value is told to
            // UpdateData, every visible item re-pushes its isSelected binding, and then
            // onSelectedInstance fires.
            set
            {
                if (mSelectedInstance == value)
                    return;
                mSelectedInstance = value;
                if (mSelectedInstance != null)
                    mSelectedInstance.UpdateData();
                for(int n=0; n<mVisibleItems.Count; n++)
                {
                    var itemIns = mVisibleItems[n] as UITemplateInstanceListItem;
                    if(itemIns)
                        itemIns.UpdateData("isSelected", itemIns.isSelected);
                }
                onSelectedInstance.Invoke(this);
            }
        }
        ITemplateInstanceBase mSelectedInstance;
        public EventDelegates1<UITemplateInstanceListItem> onClickItem = new EventDelegates1<UITemplateInstanceListItem>();
        public EventDelegates1<UITemplateInstanceList> onSelectedInstance = new EventDelegates1<UITemplateInstanceList>();
        public bool initListOnStart = true;
        public List<ITemplateInstanceBase> instances = new List<ITemplateInstanceBase>();
        protected override void Start()
        {
            base.Start();
            if (initListOnStart)
                InitList();
        }
        /// <summary>
        /// Once the list is initialized, any add rebuilds every item, not just the new one.
        /// </summary>
        public void AddInstance(ITemplateInstanceBase instance)
        {
            instances.Add(instance);
            if (listInitialized)
            {
                ClearList();
                InitList();
            }
        }
        public void RemoveInstance(ITemplateInstanceBase instance)
        {
            if (!instances.Remove(instance))
                return;
            if (listInitialized)
            {
                ClearList();
                InitList();
            }
        }
        /// <summary>
        /// index is relative to the current page. With itemCount 10 and currentPage 3, index 4 maps
        /// to 10*2+4 = 24. Results outside the instances list return null, which is how empty slots
        /// on the last page are handled.
        /// </summary>
        public ITemplateInstanceBase GetInstance(int index)
        {
            index = (itemCount * (currentPage - 1)) + index;
            if (instances.Count <= index || index < 0)
                return null;
            return instances[index];
        }
        /// <summary>
        /// Refills instances from every manager's allInstanceIds and skips ids that no longer
        /// resolve. The filter casts each instance to T, so instances of another type make it throw
        /// InvalidCastException. Unlike UITemplateList.SetupList, it does not rebuild the grid;
        /// InitList has to be called afterwards.
        /// </summary>
        public void SetupList<T>(IsInList<T> isInList) where T : ITemplateInstanceBase
        {
            instances.Clear();
            List<ITemplateInstanceManagerBase> instanceManagers;
            if (instanceManager is ITemplateInstanceManagerBase)
            {
                instanceManagers = new List<ITemplateInstanceManagerBase>();
                instanceManagers.Add((ITemplateInstanceManagerBase)instanceManager);
            }
            else
                instanceManagers = TemplateGlobalManager.FindInstanceManager(instanceType);
            for (int m = 0; m < instanceManagers.Count; m++)
            {
                var instanceIds = instanceManagers[m].allInstanceIds;
                for (int n = 0; n < instanceIds.Count; n++)
                {
                    var instance = instanceManagers[m]._GetInstance(instanceIds[n]);
                    if (instance == null)
                        continue;
                    if (isInList != null && !isInList((T)instance))
                        continue;
                    instances.Add(instance);
                }
            }
        }
        public override void InitList()
        {
            base.InitList();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
        /// <summary>
        /// Every visible item is cast to UITemplateInstanceListItem, so the grid may only hold
        /// items of that type.
        /// </summary>
        public void RefreshList()
        {
            foreach (UITemplateInstanceListItem listItem in mVisibleItems)
            {
                listItem.RefreshItem();
            }
        }
        public virtual void OnClickItem(UITemplateInstanceListItem item)
        {
            onClickItem.Invoke(item);
        }
        public delegate bool IsInList<T>(T template) where T : ITemplateInstanceBase;
    }
    /// <summary>
    /// UITemplateInstanceList를 상속 받아 구현하는 경우
    /// RefreshItem을 오버라이드하여 UITemplateInstanceList에 설정된 instance를
    /// 표현하도록 아래와 같이 구현한다.
    /// 
    /// public override void RefreshItem()
    /// {
    ///     base.RefreshItem();
    ///     if(instance != null)
    ///     { 
    ///         // Instance로 부터 데이터 획득
    ///         this.UpdateData("Instance", instance);
    ///     }
    /// }
    /// </summary>
    public class UITemplateInstanceListItem : NorneFen.Grid.GridItem
    {
        /// <summary>
        /// When left empty, no UI template is created for this item.
        /// </summary>
        public string uiTemplateType = string.Empty;
        public UITemplateInstanceList instanceList { get { return mGrid as UITemplateInstanceList; } }
        ITemplateInstanceBase mInstance;
        [DataObservable]
        public ITemplateInstanceBase instance { get { return mInstance; } }
        public virtual Type instanceType { get { return instanceList.instanceType; } }
        NorneFen.UI.UITemplateRef mUiTemplate;
        public NorneFen.UI.UITemplateRef uiTemplate { get { return mUiTemplate; } }
        /// <summary>
        /// True only when this item's instance is the same reference as the list's selected
        /// instance; a null instance matches a null selection.
        /// </summary>
        [DataObservable]
        public bool isSelected
        {
            get
            {
                return instanceList != null && instanceList.selectedInstance == this.instance;
            }
        }

        public virtual void OnSelected()
        {
        }
        public virtual void OnDeSelected()
        {
        }
        /// <summary>
        /// Creates the UI template as a child of this item, logs an error if that fails, and routes
        /// its clicks to the list. RefreshItem then runs in either case, so the instance binding is
        /// set even without a UI template.
        /// </summary>
        protected override void InitItem()
        {
            base.InitItem();
            if (!string.IsNullOrEmpty(uiTemplateType))
            {
                mUiTemplate = UI.UIManager.instance.InstantiateUiTemplate<NorneFen.UI.UITemplateRef>(uiTemplateType, transform);
                if (!mUiTemplate)
                    LogMon.LogError("UITemplateInstanceListItem.InitItem() error : UIManager.InstantiateUiTemplate() failed (" + uiTemplateType + ") !!!");
                else
                    mUiTemplate.onClickTemplate.Add(OnClickTemplate);
            }
            RefreshItem();
        }
        /// <summary>
        /// Destroys the item's UI template object and clears the reference, so the next InitItem
        /// starts from nothing.
        /// </summary>
        protected override void ReleaseItem()
        {
            base.ReleaseItem();
            if (mUiTemplate)
                UI.UIManager.Destroy(mUiTemplate.gameObject);
            mUiTemplate = null;
        }
        /// <summary>
        /// Looks up the instance for this item's page-relative index, pushes the bindings with
        /// UpdateData, and then gives the instance to the UI template.
        /// </summary>
        public void RefreshItem()
        {
            mInstance = instanceList.GetInstance(index);
            this.UpdateData();
            if (mUiTemplate)
                mUiTemplate.instance = instance;
        }
        /// <summary>
        /// Clicks on the UI template and on the item itself both go to the list's OnClickItem, so
        /// subscribers see the same event for either.
        /// </summary>
        protected virtual void OnClickTemplate(UI.UITemplateRef uiTemplateRef)
        {
            instanceList.OnClickItem(this);
        }
        protected override void OnClickItem(PointerEventData eventData)
        {
            instanceList.OnClickItem(this);
        }
    }
    [AddComponentMenu("NorneFen/NorneFen.GDK.UITemplateList")]
    public class UITemplateList : NorneFen.Grid.Grid
    {
        /// <summary>
        /// If this object implements ITemplateManager it is the only source; otherwise managers are
        /// found through templateType.
        /// </summary>
        public Manager templateManager;
        [DataObservable]
        public ITemplateBase selectedTemplate
        {
            get { return mSelectedTemplate; }
            // When CheckUpdateData reports no change, nothing else runs. Otherwise every visible
            // item refreshes its isSelected binding and onSelectedTemplate fires.
            set
            {
                if (!this.CheckUpdateData("selectedTemplate", ref mSelectedTemplate, value))
                    return;
                if (mVisibleItems != null)
                {
                    for (int n = 0; n < mVisibleItems.Count; n++)
                    {
                        var itemIns = mVisibleItems[n] as UITemplateListItem;
                        if (itemIns)
                            itemIns.UpdateData("isSelected", itemIns.isSelected);
                    }
                }
                onSelectedTemplate.Invoke(this);
            }
        }
        ITemplateBase mSelectedTemplate;
        public EventDelegates1<UITemplateList> onSetupList = new EventDelegates1<UITemplateList>();
        public EventDelegates1<UITemplateListItem> onClickItem = new EventDelegates1<UITemplateListItem>();
        public EventDelegates1<UITemplateList> onSelectedTemplate = new EventDelegates1<UITemplateList>();
        public bool initListOnStart = true;
        public List<ITemplateBase> templates = new List<ITemplateBase>();
        public Type templateType;
        protected override void Start()
        {
            base.Start();
            if (initListOnStart)
                InitList();
        }
        /// <summary>
        /// Unlike the instance list, the index is used as given, with no page offset.
        /// </summary>
        public ITemplateBase GetTemplate(int index)
        {
            if (templates.Count <= index || index < 0)
                return null;
            return templates[index];
        }
        /// <summary>
        /// Searches only the items currently visible, not the whole templates list. With a null
        /// predicate, the first visible item whose template casts to T is returned.
        /// </summary>
        public UITemplateListItem FindListItem<T>(Predicate<T> predicate) where T : class, ITemplateBase
        {
            for (int n = 0; n < mVisibleItems.Count; n++)
            {
                var itemIns = mVisibleItems[n] as UITemplateListItem;
                if (!itemIns || itemIns.template == null)
                    continue;
                var template = itemIns.template as T;
                if (template == null)
                    continue;
                if (predicate == null || predicate(template))
                    return itemIns;
            }
            return null;
        }
        /// <summary>
        /// Same matching as FindListItem, but every match is appended to the caller's list, which
        /// is not cleared first.
        /// </summary>
        public void FindListItems<T>(Predicate<T> predicate, List<UITemplateListItem> items) where T : class, ITemplateBase
        {
            for (int n = 0; n < mVisibleItems.Count; n++)
            {
                var itemIns = mVisibleItems[n] as UITemplateListItem;
                if (!itemIns || itemIns.template == null)
                    continue;
                var template = itemIns.template as T;
                if (template == null)
                    continue;
                if (predicate == null || predicate(template))
                    items.Add(itemIns);
            }
        }
        public void AddTemplate(ITemplateBase template)
        {
            templates.Add(template);
            if (listInitialized)
            {
                ClearList();
                InitList();
            }
        }
        public void RemoveTemplate(ITemplateBase template)
        {
            if (!templates.Remove(template))
                return;
            if (listInitialized)
            {
                ClearList();
                InitList();
            }
        }
        /// <summary>
        /// Inside the loop the local templates is the manager's list and this.templates is the
        /// field being filled. Sorting runs once after all managers are merged. onSetupList fires
        /// before the rebuild, so handlers can change templates before InitList sizes the grid.
        /// </summary>
        public void SetupList<T>(IsInList<T> isInList, Comparison<ITemplateBase> comparison) where T : ITemplateBase
        {
            templates.Clear();
            List<ITemplateManager> templateManagers;
            if (templateManager is ITemplateManager)
            {
                templateManagers = new List<ITemplateManager>();
                templateManagers.Add((ITemplateManager)templateManager);
            }
            else
                templateManagers = TemplateGlobalManager.FindTemplateManager(templateType); 
            for (int m = 0; m < templateManagers.Count; m++)
            {
                // templateList may be a shared buffer that the manager reuses, so it is read
                // through once here and not kept.
                var templates = templateManagers[m].templateList;
                for (int n = 0; n < templates.Count; n++)
                {
                    if (templates[n] == null)
                        continue;
                    if (isInList != null && !isInList((T)templates[n]))
                        continue;
                    this.templates.Add(templates[n]);
                }
            }
            if (comparison != null)
                this.templates.Sort(comparison);
            onSetupList.Invoke(this);
            if (listInitialized)
            {
                ClearList();
                InitList();
            }
        }
        /// <summary>
        /// Clearing the selection first makes onSelectedTemplate fire before the items go away.
        /// </summary>
        public override void ClearList(bool isBeingDestroyed = false)
        {
            selectedTemplate = null;
            base.ClearList(isBeingDestroyed);
        }
        /// <summary>
        /// The grid is sized to the template count before the base class builds the items, and the
        /// selection is reset afterwards, so a rebuilt list always starts with nothing selected.
        /// </summary>
        public override void InitList()
        {
            SetupSize(templates.Count);
            base.InitList();
            selectedTemplate = null;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
        public void RefreshList()
        {
            // Every visible item is cast to UITemplateListItem, so the grid may only hold items of
            // that type.
            foreach (UITemplateListItem listItem in mVisibleItems)
            {
                listItem.RefreshItem();
            }
        }
        public virtual void OnClickItem(UITemplateListItem item)
        {
            onClickItem.Invoke(item);
        }
        public delegate bool IsInList<T>(T template) where T : ITemplateBase;
    }
    #endregion UI
}
