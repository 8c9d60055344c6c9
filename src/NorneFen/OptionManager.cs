/*
 * Keeps a registry of IOption objects keyed by name, plus a list of the same options sorted by
 * optionOrder, and a set of change callbacks per option name. AddOption and RemoveOption update
 * both collections, re-sort the list and then invoke any callbacks registered under that name;
 * ChangedOption, called by an option after its value changes, invokes the same callbacks and then
 * the OnChangeOption hook. Callbacks may be registered before the option exists: their set is
 * created on demand, and the callback runs at once if the option is already present. Save and load
 * serialize this object as JSON into PlayerPrefs under saveKey, with virtual hooks around each
 * step.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace NorneFen
{
    /// <summary>
    /// - OptionItem 목록 관리자 클래스
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class OptionManager : ManagerBase<OptionManager>
    {
        /// <summary>
        /// Entries are created only by GetDelegates with add set to true, and this class never
        /// removes one, even after its option is removed.
        /// </summary>
        protected Dictionary<string, EventDelegates1<IOption>> mOnChangeOptionList = new Dictionary<string, EventDelegates1<IOption>>();

        #region Parameters
        /// <summary>
        /// 저장 key 값
        /// </summary>
        public string saveKey = "Options";
        public bool loadOnAwake = true;

        /// <summary>
        /// Name lookup and display order hold the same option objects; AddOption and RemoveOption
        /// keep the two in step.
        /// </summary>
        protected Dictionary<string, IOption> mOptionDict = new Dictionary<string, IOption>();
        List<IOption> mOptionList = new List<IOption>();
        #endregion

        #region Properties
        /// <summary>
        /// Returns a copy, so callers can iterate it while options are added or removed without
        /// disturbing the manager's own list.
        /// </summary>
        public List<IOption> allOptions { get { return new List<IOption>(mOptionList); } }
        #endregion

        #region Base Method
        public override void OnPostAwake()
        {
            base.OnPostAwake();

            // With loadOnAwake off, LoadOptions must be called explicitly for saved values to be
            // applied.
            if (loadOnAwake)
                LoadOptions();
        }
        #endregion

        #region Option Method
        /// <summary>
        /// 옵션 추가
        /// </summary>
        /// <param name="option"></param>
        public void AddOption(IOption option)
        {
            // A duplicate name is rejected with an error, and the first registration stays in
            // place.
            if (mOptionDict.ContainsKey(option.optionName))
            {
                LogMon.LogError("OptionManager.AddOption() error : already added option(" + option.optionName + ") !!!");
                return;
            }

            mOptionDict.Add(option.optionName, option);
            mOptionList.Add(option);

            // optionOrder 순으로 ordering 해줌
            mOptionList.Sort(CompareOption);

            // 델리게이트 실행 - 리스트 미완성일 수 있을 떄를 대비해서 마지막으로 델리게이트 전달.
            EventDelegates1<IOption> delegates = GetDelegates(option.optionName, false);
            // The lookup passes add as false, so no empty callback set is created for names nobody
            // listens to.
            if (delegates != null)
                delegates.Invoke(option);
        }

        /// <summary>
        /// 옵션 제거
        /// </summary>
        /// <param name="optionName"></param>
        /// <returns></returns>
        public bool RemoveOption(string optionName)
        {
            IOption option = null;
            // An unknown name returns false without touching the collections or the callbacks.
            if (mOptionDict.TryGetValue(optionName, out option) == false)
                return false;

            mOptionDict.Remove(optionName);
            mOptionList.Remove(option);

            // optionOrder 순으로 ordering 해줌
            mOptionList.Sort(CompareOption);

            // 델리게이트 실행 - 리스트 미완성일 수 있을 떄를 대비해서 마지막으로 델리게이트 전달.
            EventDelegates1<IOption> delegates = GetDelegates(optionName, false);
            // Listeners receive the removed option, but GetOption now returns null for that name,
            // which is how OptionToggler and UIOption detect the removal.
            if (delegates != null)
                delegates.Invoke(option);

            return true;
        }

        protected virtual int CompareOption(IOption o1, IOption o2)
        {
            // Sorts ascending by optionOrder: orders 1 and 3 give -2, so the order-1 option comes
            // first. List.Sort is not stable, so options with equal order may appear in any
            // sequence.
            return o1.optionOrder - o2.optionOrder;
        }

        /// <summary>
        /// 옵션 얻기
        /// </summary>
        /// <param name="optionName"></param>
        /// <returns></returns>
        public IOption GetOption(string optionName)
        {
            IOption option;
            // Returns null rather than throwing for an unknown name.
            if (mOptionDict.TryGetValue(optionName, out option) == false)
                return null;

            return option;
        }
        #endregion

        #region Delegate Method
        /// <summary>
        /// 옵션 선택 변경 이벤트 추가
        /// </summary>
        /// <param name="optionName"></param>
        /// <param name="onChangeList"></param>
        public void AddOptionListDelegate(string optionName, System.Action<IOption> onChangeList)
        {
            // Creates the callback set if needed, so a listener can subscribe before the option
            // itself is added.
            EventDelegates1<IOption> event_delegates = GetDelegates(optionName, true);
            event_delegates.Add(onChangeList);

            // 이미 OptionItem이 추가되어있다면 바로 콜백 실행 - 이전 저장 option 리스트를 불러온 상황일 수 있기 때문에
            IOption option = GetOption(optionName);
            if (option != null)
                onChangeList(option);
        }

        /// <summary>
        /// 옵션 선택 변경 이벤트 제거
        /// </summary>
        /// <param name="optionName"></param>
        /// <param name="onChangeList"></param>
        public void RemoveOptionListDelegate(string optionName, System.Action<IOption> onChangeList)
        {
            EventDelegates1<IOption> event_delegates = GetDelegates(optionName, false);
            if (event_delegates == null) return;

            event_delegates.Remove(onChangeList);
        }

        /// <summary>
        /// 옵션 선택 변경 실행
        /// </summary>
        /// <param name="option"></param>
        public void ChangedOption(IOption option)
        {
            // The option object is passed to listeners as given, not looked up again by name.
            EventDelegates1<IOption> event_delegates = GetDelegates(option.optionName, false);
            if (event_delegates != null)
                event_delegates.Invoke(option);

            // The subclass hook runs after every per-name listener has been called.
            OnChangeOption(option);
        }

        protected virtual void OnChangeOption(IOption option)
        { 
        }

        /// <summary>
        /// With add false, a missing name yields null; with add true, an empty set is created,
        /// stored under the name and returned.
        /// </summary>
        protected EventDelegates1<IOption> GetDelegates(string optionName, bool add)
        {
            EventDelegates1<IOption> event_delegates;
            if (mOnChangeOptionList.TryGetValue(optionName, out event_delegates))
                return event_delegates;

            if (!add) return null;

            event_delegates = new EventDelegates1<IOption>();
            mOnChangeOptionList.Add(optionName, event_delegates);

            return event_delegates;
        }
        #endregion

        #region Save & Load Option
        protected virtual void OnSavingOptions()
        {
        }

        protected virtual void OnSaveOptions(ref string json)
        {
        }

        /// <summary>
        /// 옵션을 저장
        /// </summary>
        public void SaveOptions()
        {
            // An empty key disables saving entirely, leaving only a warning.
            if (string.IsNullOrEmpty(saveKey))
            {
                LogMon.LogWarning("OptionManager.SaveOptions() warning : saveKey is empty !!!", this);
                return;
            }

            // Order matters: OnSavingOptions lets a subclass prepare its data, then the object is
            // serialized, then OnSaveOptions may rewrite the JSON text before it is stored.
            // Because of MemberSerialization.OptIn, only members marked for serialization are
            // written, and this class marks none itself.
            OnSavingOptions();

            string json = JsonDotNetHelper.ToJson(this);

            OnSaveOptions(ref json);

            if (debug) LogMon.Log("OptionManager.SaveOptions() : \n" + json, this);

            PlayerPrefs.SetString(saveKey, json);
            // PlayerPrefs.Save writes to disk now rather than waiting for the application to quit.
            PlayerPrefs.Save();
        }

        protected virtual void OnLoadedOptions()
        {
        }

        protected virtual void OnLoadOptions(ref string json)
        {
        }

        /// <summary>
        /// 옵션을 불러옴
        /// </summary>
        public void LoadOptions()
        {
            if (string.IsNullOrEmpty(saveKey))
            {
                LogMon.LogWarning("OptionManager.LoadOptions() warning : saveKey is empty !!!", this);
                return;
            }

            string json = PlayerPrefs.GetString(saveKey);

            if (debug) LogMon.Log("OptionManager.LoadOptions() : \n" + json, this);

            // GetString returns an empty string for a missing key, so on first run nothing is
            // populated and neither load hook is called.
            if (string.IsNullOrEmpty(json)) return;

            // OnLoadOptions may rewrite the stored text before it is populated onto this object;
            // OnLoadedOptions runs after the populate call.
            OnLoadOptions(ref json);

            JsonDotNetHelper.FromJson(this, json);

            OnLoadedOptions();
        }
        #endregion
    }
}
