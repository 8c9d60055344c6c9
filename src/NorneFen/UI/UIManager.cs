/*
 * Tracks, per UI type string, a set of disable keys: a type is enabled only while its set is
 * empty, and the Group components registered under it are told to enable or disable when it flips.
 * It also keeps at most one live tooltip and routes popup messages to containers cloned at
 * startup. It downloads textures by URL with one shared request per URL, hands the result to
 * waiting RawImages and callbacks, and drops idle entries from Update after releaseTextureSeconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using NorneFen.Util;

namespace NorneFen.UI
{
	/// <summary>
	/// UI를 관리하는 클래스 입니다.
	/// ex) UI 비활성화, 튤팁 및 팝업
	/// </summary>
	public class UIManager : ManagerBase<UIManager>
	{
		/// <summary>
		/// 마우스가 UI위에 있거나 선택된 GameObject가 있는지
		/// </summary>
		public static bool isPointedUI { get { EventSystem eventSystem = EventSystem.current; return eventSystem && (eventSystem.IsPointerOverGameObject(0) || eventSystem.currentSelectedGameObject); } }

		/// <summary>
		/// Listeners are notified through UpdateData only when the value changes; Update refreshes
		/// both of these only while debug is set.
		/// </summary>
		[DataObservable]
		public bool isPointerGameObject { get { return mIsPointerGameObject; } set { if (mIsPointerGameObject == value) return; mIsPointerGameObject = value; this.UpdateData("isPointerGameObject", isPointerGameObject); } }
		[DataObservable]
		public GameObject currentSelectedGameObject { get { return mCurrentSelectedGameObject; } set { if (mCurrentSelectedGameObject == value) return; mCurrentSelectedGameObject = value; this.UpdateData("currentSelectedGameObject", currentSelectedGameObject); } }

		private bool mIsPointerGameObject;
		private GameObject mCurrentSelectedGameObject;

		public Tooltip currentTooltip { get; private set; }
		public TooltipContainer currentTooltipContainer { get; private set; }

		public bool useCache; // 오브젝트 풀링 사용 여부
		/// <summary>
		/// Built by uiTemplateDict on first read; null until then.
		/// </summary>
		private Dictionary<string, UITemplate> mUiItemDict;
		public GameObject loadingPrefab;

		[EditorButton("TestClearUrlTextures")] public bool testClearUrlTextures;

		public List<Tooltip> tooltipList = new List<Tooltip>();

		public List<PopupMessageContainer> popupMessageContainers = new List<PopupMessageContainer>();
		[PopupMessageType]
		public string systemPopupMessageType = string.Empty;
		/// <summary>
		/// Clones made in OnPostAwake; popup messages go to these, not to the prefab list above.
		/// </summary>
		protected List<PopupMessageContainer> mPopupMessageContainers = new List<PopupMessageContainer>();

		public float editorLoadingDelay = 2.0f;

		public List<UIStatus> uiStatusList = new List<UIStatus>();
		/// <summary>
		/// Keys set by DisableAllUIs, copied into every UIStatus created later so a type first seen
		/// afterwards also starts disabled.
		/// </summary>
		private HashSet<string> mDefaultDisableKeys = new HashSet<string>();

		public List<UITemplate> uiTemplatePrefabs = new List<UITemplate>();

		public float loadingRotationSpeed = -180.0f;

		/// <summary>
		/// Seconds an entry may sit with no waiting RawImage before UpdateUrlTextures drops it from
		/// the cache.
		/// </summary>
		public float releaseTextureSeconds = 1800.0f;
		/// <summary>
		/// URL to shared load state; mUrlTextureList holds the same entries for indexed removal
		/// while iterating.
		/// </summary>
		private Dictionary<string, UrlTexture> mUrlTextureDict = new Dictionary<string, UrlTexture>();
		private List<UrlTexture> mUrlTextureList = new List<UrlTexture>();
		/// <summary>
		/// Reverse maps from each waiting RawImage and callback to its URL, used by
		/// CancelLoadTexture. Since LoadTexture cancels first, each key waits on at most one URL.
		/// </summary>
		private Dictionary<RawImage, string> mTextureDict = new Dictionary<RawImage, string>();
		private Dictionary<System.Action<Texture>, string> mCallbackDict = new Dictionary<System.Action<Texture>, string>();

		public static List<Tooltip> GetTooltipList()
		{
			return instance ? instance.tooltipList : null;
		}

		/// <summary>
		/// Each container prefab is cloned and parented under the manager, so the clones are
		/// destroyed along with it.
		/// </summary>
		public override void OnPostAwake()
		{
			base.OnPostAwake();

			foreach (PopupMessageContainer popup in popupMessageContainers)
			{
				PopupMessageContainer newPopup = Generic.Instantiate(popup);
				mPopupMessageContainers.Add(newPopup);
				newPopup.transform.SetParent(transform);
			}
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void Update()
		{
			if (debug)
			{
				EventSystem eventSystem = EventSystem.current;
				if (eventSystem)
				{
					isPointerGameObject = eventSystem.IsPointerOverGameObject(0);
					currentSelectedGameObject = eventSystem.currentSelectedGameObject;
				}
			}

			UpdateUrlTextures();

		}

		/// <summary>
		/// The same static list is cleared and refilled on each call and returned; with no manager
		/// instance it keeps whatever the previous call filled in.
		/// </summary>
		private static List<string> mPopupTypeList = new List<string>();
		public static List<string> GetPopupTypeList()
		{
			if (instance)
			{
				mPopupTypeList.Clear();
				foreach (PopupMessageContainer uiPopupStatus in instance.popupMessageContainers)
				{
					if (uiPopupStatus)
					{
						mPopupTypeList.Add(uiPopupStatus.popupType);
					}
				}
			}
			return mPopupTypeList;
		}

		/// <summary>
		/// popupType에 해당하는 PopupStatus에 메세지를 추가시킵니다.
		/// </summary>
		public PopupMessage AddPopupMessage(string popupType, string message, float duration = -1f)
		{
			if (string.IsNullOrEmpty(popupType))
			{
				return AddPopupMessage(message, duration);
			}

			// The first live clone with a matching popupType receives the message; null when none
			// matches.
			foreach (PopupMessageContainer popup in mPopupMessageContainers)
			{
				if (popup && popup.popupType.Equals(popupType))
				{
					return popup.AddPopupMessage(message, duration);
				}
			}
			return null;
		}

		public PopupMessage AddPopupMessage(string message, float duration = -1f)
		{
			// The first clone is the default container; returns null if there are none or it has
			// been destroyed.
			if (mPopupMessageContainers.Count > 0 && mPopupMessageContainers[0])
			{
				return mPopupMessageContainers[0].AddPopupMessage(message, duration);
			}
			return null;
		}

		protected virtual void LateUpdate()
		{
		}

		public UITemplate GetUiItemTemplate(string templateType)
		{
			UITemplate template;
			if (!uiTemplateDict.TryGetValue(templateType, out template)) return null;
			return template;
		}

		public Tooltip ShowTooltip(TooltipContainer container, Vector3 position)
		{
			// Only one tooltip lives at a time, so any current one is removed first.
			if (currentTooltip) HideTooltip(null);
			// The first non-null tooltip whose tooltipType matches the container's is used; with
			// no match null is returned and nothing is shown.
			for (int i = 0; i < tooltipList.Count; i++)
			{
				if (tooltipList[i] && tooltipList[i].tooltipType == container.tooltipType)
				{
					currentTooltipContainer = container;
					currentTooltip = tooltipList[i].ShowTooltip(container, position);
					return currentTooltip;
				}
			}
			return null;
		}
		public void HideTooltip(TooltipContainer container)
		{
			// A null container hides whatever tooltip is shown; a non-null one hides only if it
			// opened the current tooltip, so a late hide from another container does nothing.
			if (!currentTooltip || container && currentTooltipContainer != container) return;
			Destroy(currentTooltip.gameObject);
			currentTooltipContainer = null;
			currentTooltip = null;
		}

		/// <summary>
		/// Enable state of one UI type, held as a set of disable keys so several callers can each
		/// turn it off independently; it is on again only when every key is gone.
		/// </summary>
		[Serializable]
		public class UIStatus
		{
			public string uiType;
			public List<Group> groupList = new List<Group>();

			private HashSet<string> mDisableKeys = new HashSet<string>();

			public bool enabled { get { return mDisableKeys.Count == 0; } }

			/// <summary>
			/// Replaces the keys with a copy. Groups are notified only when this flips the type
			/// from enabled to disabled, because the check also needs the new set to be non-empty.
			/// Example: empty set, incoming {"loading"}: enabled goes true to false and each group
			/// gets SetDisabled.
			/// </summary>
			public void SetDisableKeys(HashSet<string> disableKeys)
			{
				bool flag = enabled;
				mDisableKeys = new HashSet<string>(disableKeys);
				if (flag != enabled && mDisableKeys.Count > 0)
				{
					for (int i = 0; i < groupList.Count; i++)
					{
						if (!groupList[i]) continue;
						if (enabled) groupList[i].SetEnabled(uiType);
						else groupList[i].SetDisabled(uiType);
					}
				}
			}

			/// <summary>
			/// An empty key clears every key and forces the type on; a named key removes only that
			/// one. Groups hear SetEnabled only when the last key goes: keys {a,b}, SetEnabled("a")
			/// leaves {b} and notifies nobody.
			/// </summary>
			public void SetEnabled(string disableKey = "")
			{
				if (enabled) return;

				if (string.IsNullOrEmpty(disableKey)) mDisableKeys.Clear();
				else mDisableKeys.Remove(disableKey);

				if (mDisableKeys.Count > 0) return;

				for (int i = 0; i < groupList.Count; i++)
				{
					if (groupList[i]) groupList[i].SetEnabled(uiType);
				}
			}

			public void SetDisabled(string disableKey)
			{
				// A named key is required; an empty one is logged and the status is left
				// unchanged.
				if (string.IsNullOrEmpty(disableKey))
				{
					LogMon.LogError("UIManager.UIStatus.SetDisabled() error : (" + uiType + ") disableKey empty !!!");
					return;
				}
				// Adding an existing key again does nothing, so a key counts once however often it
				// is disabled.
				if (mDisableKeys.Contains(disableKey)) return;

				bool enabled = this.enabled;
				mDisableKeys.Add(disableKey);

				// Groups were told when the first key went in, so only the enabled-to-disabled
				// transition notifies them.
				if (!enabled) return;

				for (int i = 0; i < groupList.Count; i++)
				{
					if (groupList[i]) groupList[i].SetDisabled(uiType);
				}
			}
		}

		/// <summary>
		/// Exact uiType match by linear search; every miss creates and appends a new status seeded
		/// with mDefaultDisableKeys, so a type first seen after DisableAllUIs starts disabled.
		/// </summary>
		protected UIStatus GetUIStatus(string uiType, bool add)
		{
			UIStatus uiStatus = null;
			for (int i = 0; i < uiStatusList.Count; i++)
			{
				uiStatus = uiStatusList[i];
				if (uiStatus.uiType.Equals(uiType)) return uiStatus;
			}

			uiStatus = new UIStatus();
			uiStatus.uiType = uiType;
			uiStatus.SetDisableKeys(mDefaultDisableKeys); // 새로 생길때, 기존에 disable 된 UI인지 확인
			uiStatusList.Add(uiStatus);
			return uiStatus;
		}

		/// <summary>
		/// Adds the group to the status of each of its uiTypes, creating statuses as needed and
		/// skipping duplicates. If any of those types is disabled the group is disabled at once; a
		/// group whose types are all enabled is left as it is.
		/// </summary>
		public void RegisterUI(Group ui)
		{
			bool dirty = false;
			foreach (string uiType in ui.uiTypes)
			{
				UIStatus uiStatus = GetUIStatus(uiType, true);
				if (!uiStatus.groupList.Contains(ui)) uiStatus.groupList.Add(ui);
				if (!uiStatus.enabled)
				{
					dirty = true;
				}
			}
			if (dirty)
			{
				ui.SetDisabled();
			}
		}
		/// <summary>
		/// The lookup goes through GetUIStatus, so a type without a status gets one created before
		/// the removal.
		/// </summary>
		public void UnregisterUI(Group ui)
		{
			foreach (string uiType in ui.uiTypes)
			{
				UIStatus uiStatus = GetUIStatus(uiType, true);
				if (uiStatus == null) continue;
				uiStatus.groupList.Remove(ui);
            }
		}

		/// <summary>
		/// Unknown types are created on demand and report enabled unless default disable keys
		/// exist.
		/// </summary>
		public bool IsEnabledUI(string uiType)
		{
			UIStatus uiStatus = GetUIStatus(uiType, true);
			return uiStatus.enabled;
		}

		/// <summary>
		/// The key is stored for statuses created later, then added to every existing status.
		/// </summary>
		public void DisableAllUIs(string disableKey)
		{
			mDefaultDisableKeys.Add(disableKey);
			for (int i = 0; i < uiStatusList.Count; i++)
			{
				UIStatus uiStatus = uiStatusList[i];
				uiStatus.SetDisabled(disableKey);
			}
		}

		/// <summary>
		/// An empty key clears every default and every per-type key, enabling all types; a named
		/// key is removed everywhere, and a type holding other keys stays off.
		/// </summary>
		public void EnableAllUIs(string disableKey)
		{
			if (string.IsNullOrEmpty(disableKey)) mDefaultDisableKeys.Clear();
			else mDefaultDisableKeys.Remove(disableKey);
			for (int i = 0; i < uiStatusList.Count; i++)
			{
				UIStatus uiStatus = uiStatusList[i];
				uiStatus.SetEnabled(disableKey);
			}
		}

		/// <summary>
		/// With the default empty key UIStatus.SetDisabled logs an error and changes nothing, so
		/// only calls with a key take effect.
		/// </summary>
		public void DisableUI(string uiType, string disableKey = "")
		{
			UIStatus uiStatus = GetUIStatus(uiType, true);
			uiStatus.SetDisabled(disableKey);
		}

		/// <summary>
		/// The default empty key clears every key on the type, enabling it outright.
		/// </summary>
		public void EnableUI(string uiType, string disableKey = "")
		{
			UIStatus uiStatus = GetUIStatus(uiType, true);
			uiStatus.SetEnabled(disableKey);
		}

		/// <summary>
		/// Built once on first read from uiTemplatePrefabs, skipping empty types and logging
		/// duplicates while keeping the first; later edits to the prefab list are not seen. The Add
		/// inside the loop reads this property again, which returns the dictionary already
		/// assigned.
		/// </summary>
		public Dictionary<string, UITemplate> uiTemplateDict
		{
			get
			{
				if (mUiItemDict == null)
				{
					mUiItemDict = new Dictionary<string, UITemplate>();
					for (int i = 0; i < uiTemplatePrefabs.Count; i++)
					{
						UITemplate uiItem = uiTemplatePrefabs[i];
						if (string.IsNullOrEmpty(uiItem.uiTemplateType)) continue;
						if (mUiItemDict.ContainsKey(uiItem.uiTemplateType))
						{
							LogMon.LogError("ItemManager.get_uiTemplateDict error : duplicated key exist (" + uiItem.uiTemplateType + ") !!!");
						}
						else uiTemplateDict.Add(uiItem.uiTemplateType, uiItem);
					}
				}
				return mUiItemDict;
			}
		}

		/// <summary>
		/// Inside this class, Destroy calls with a GameObject resolve here, handing tooltips and
		/// loading objects to ObjectCacheManager.
		/// </summary>
		public static void Destroy(GameObject clone)
		{
			ObjectCacheManager.Destroy(clone);
		}


		/// <summary>
		/// Returns null for an empty type, and with a logged error when the template is missing or
		/// is not a T.
		/// </summary>
		public T InstantiateUiTemplate<T>(string templateType, Transform parent)
			where T : UITemplate
		{
			if (string.IsNullOrEmpty(templateType))
			{
				return null;
			}

			T template = GetUiItemTemplate(templateType) as T;
			if (!template)
			{
				LogMon.LogError("UIManager.InstantiateUiTemplate() error : ItemManager.GetUiItemTemplate() failed (" + templateType + "), type (" + typeof(T).ToString() + ") !!!");
				return null;
			}

			T clone = null;
			// The object cache is used only when useCache is on and a cache manager exists;
			// otherwise a plain instantiate under parent.
			if (useCache && ObjectCacheManager.instance)
			{
				clone = ObjectCacheManager.instance.InstantiateComponent<T>(template, parent, true);
			}
			else
			{
				clone = Generic.Instantiate(template, parent);
			}

			// Whichever path made the clone, its activeSelf is set to match the template's.
			if (clone.gameObject.activeSelf != template.gameObject.activeSelf)
			{
				clone.gameObject.SetActive(template.gameObject.activeSelf);
			}

			// Each clone carries a CachedObject, added if absent, marked InUse.
			CachedObject co = clone.GetOrAddComponent<CachedObject>();
			co.status = CachedObject.Status.InUse;
			return clone;
		}

		/// <summary>
		/// Shared state for one URL: the RawImages and callbacks waiting on it, the loading objects
		/// shown meanwhile, and the result once loaded. emptyElapsed counts seconds with no waiting
		/// RawImage.
		/// </summary>
		public class UrlTexture
		{
			public float emptyElapsed;
			public string url;
			public Texture texture;
			public bool loading, loaded;
			public List<RawImage> textures = new List<RawImage>();
			public List<GameObject> loadingObjects = new List<GameObject>();
			public Dictionary<RawImage, GameObject> loadingTextureDict = new Dictionary<RawImage, GameObject>();
			public EventDelegates1<Texture> onLoaded = new EventDelegates1<Texture>();
		}

		/// <summary>
		/// Drops all URL bookkeeping at once; a download already running keeps its entry in its
		/// coroutine, but that entry can no longer be found by URL.
		/// </summary>
		public void TestClearUrlTextures()
		{
			mUrlTextureDict.Clear();
			mUrlTextureList.Clear();
			mTextureDict.Clear();
			mCallbackDict.Clear();
		}

		protected virtual void UpdateUrlTextures()
		{
			// 마지막으로 사용된 후 releaseTextureSeconds가 지난 텍스쳐 삭제
			for (int i = 0; i < mUrlTextureList.Count; i++)
			{
				UrlTexture urlTexture = mUrlTextureList[i];
				// Destroyed RawImages compare equal to null under Unity's ==, and RemoveAt(k--)
				// steps back so the next element is not skipped.
				for (int k = 0; k < urlTexture.textures.Count; k++)
				{
					if (urlTexture.textures[k] == null)
					{
						urlTexture.textures.RemoveAt(k--);
					}
				}
				// Only entries with no RawImage age, and LoadTexture resets emptyElapsed. A
				// finished download clears its RawImage list, so the countdown starts then: with
				// 1800 seconds, an unrequested URL is dropped about 30 minutes after it loaded.
				// RemoveAt(i--) keeps the index valid.
				if (urlTexture.textures.Count == 0)
				{
					urlTexture.emptyElapsed += Time.deltaTime;
					if (urlTexture.emptyElapsed >= releaseTextureSeconds)
					{
						mUrlTextureDict.Remove(urlTexture.url);
						mUrlTextureList.RemoveAt(i--);
					}
				}
			}
		}

		/// <summary>
		/// Detaches a RawImage and a callback from whatever URLs they wait on, each looked up on
		/// its own through mTextureDict and mCallbackDict, and returns the RawImage's loading
		/// object. The download keeps running for other waiters.
		/// </summary>
		public void CancelLoadTexture(RawImage source, System.Action<Texture> onLoaded, bool isDestroying)
		{
			string url;
			UrlTexture urlTexture;
			if (source && mTextureDict.TryGetValue(source, out url) && mUrlTextureDict.TryGetValue(url, out urlTexture))
			{
				if (debug) LogMon.Log(string.Format("UIManager.CancelLoadTexture() : url ({0}), source ({1})", url, UnityUtil.GetHierarchyPath(source.transform)));
				mTextureDict.Remove(source);
				urlTexture.textures.Remove(source);
				GameObject loadingObject;
				if (urlTexture.loadingTextureDict.TryGetValue(source, out loadingObject))
				{
					ReturnLoadingObject(loadingObject, isDestroying);
					urlTexture.loadingTextureDict.Remove(source);
				}
			}
			if (onLoaded != null && mCallbackDict.TryGetValue(onLoaded, out url) && mUrlTextureDict.TryGetValue(url, out urlTexture))
			{
				if (debug) LogMon.Log(string.Format("UIManager.CancelLoadTexture() : url ({0}), onLoaded ({1})", url, onLoaded.ToString()));
				mCallbackDict.Remove(onLoaded);
				urlTexture.onLoaded.Remove(onLoaded);
				GameObject loadingObject;
				// ReferenceEquals tests for a real null, so a RawImage already destroyed on the
				// Unity side still has its loading object returned.
				if (!ReferenceEquals(source, null) && urlTexture.loadingTextureDict.TryGetValue(source, out loadingObject))
				{
					ReturnLoadingObject(loadingObject, isDestroying);
					urlTexture.loadingTextureDict.Remove(source);
				}
			}
		}

		/// <summary>
		/// Requests url for a RawImage, a callback, or both. Any earlier request by the same
		/// RawImage or callback is cancelled first, which also keeps the dictionary Add calls below
		/// from meeting a duplicate key. A loaded entry is served at once; otherwise the waiters
		/// are queued.
		/// </summary>
		public void LoadTexture(string url, RawImage source, System.Action<Texture> onLoaded)
		{
			// An empty URL reports null to the callback at once and leaves the RawImage untouched.
			if (string.IsNullOrEmpty(url))
			{
				onLoaded?.Invoke(null);
				return;
			}

			if (debug) LogMon.Log(string.Format("UIManager.LoadTexture() : url ({0}), source ({1}), onLoaded ({2})", url, source ? UnityUtil.GetHierarchyPath(source.transform) : string.Empty, onLoaded != null ? onLoaded.ToString() : string.Empty));

			CancelLoadTexture(source, onLoaded, false);

			UrlTexture urlTexture;
			if (!mUrlTextureDict.TryGetValue(url, out urlTexture))
			{
				urlTexture = new UrlTexture();
				urlTexture.url = url;
				mUrlTextureDict.Add(url, urlTexture);
				mUrlTextureList.Add(urlTexture);
			}

			urlTexture.emptyElapsed = 0.0f;
			// A failed download also ends with loaded set and a null texture, so later requests
			// for that URL get null at once until the entry is released.
			if (urlTexture.loaded)
			{
				if (source) source.texture = urlTexture.texture;
				onLoaded?.Invoke(urlTexture.texture);
				return;
			}

			if (source)
			{
				// A RawImage already in the list is set to null here, so it is not added twice and
				// gets no second loading object.
				if (urlTexture.textures.Contains(source)) source = null;
				else
				{
					mTextureDict.Add(source, url);
					urlTexture.textures.Add(source);
				}
			}
			if (onLoaded != null)
			{
				mCallbackDict.Add(onLoaded, url);
				urlTexture.onLoaded.Add(onLoaded);
			}

			// One coroutine per URL; later requests join its waiter lists.
			if (!urlTexture.loading)
			{
				StartCoroutine(ProcessLoadTexture(urlTexture));
			}

			if (source)
			{
				// loading
				GameObject loadingObject = NewLoadingTexture(source);
				if (loadingObject)
				{
					// The dictionary keeps the first loading object per RawImage for cancelling,
					// while loadingObjects lists every one so all are returned when the download
					// ends.
					if (!urlTexture.loadingTextureDict.ContainsKey(source))
					{
						urlTexture.loadingTextureDict.Add(source, loadingObject);
					}
					urlTexture.loadingObjects.Add(loadingObject);
				}
			}
		}

		/// <summary>
		/// Spawns loadingPrefab through the object cache as a child of the RawImage.
		/// </summary>
		protected virtual GameObject NewLoadingTexture(RawImage source)
		{
			return ObjectCacheManager.instance.Instantiate(loadingPrefab, source.transform, true);
		}

		protected virtual void ReturnLoadingObject(GameObject loadingObject, bool isDestroying)
		{
			// Null or destroyed loading objects are skipped; others go through Destroy.
			if (!loadingObject) return;
			Destroy(loadingObject);
		}

		/// <summary>
		/// Downloads with WWW, then applies the texture, null on error, to each live waiting
		/// RawImage, returns the loading objects, removes callbacks from mCallbackDict, invokes
		/// them and clears the waiter lists.
		/// </summary>
		protected IEnumerator ProcessLoadTexture(UrlTexture urlTexture)
		{
			urlTexture.loading = true;
			using (WWW www = new WWW(urlTexture.url))
			{
				yield return www;

				if (!string.IsNullOrEmpty(www.error))
				{
					LogMon.LogWarning(string.Format("UIManager.ProcessLoadTexture() warning : failed to download Texture ({0}) !!!", urlTexture.url));

					urlTexture.texture = null;
				}
				else
				{
					urlTexture.texture = www.texture;
				}

				for (int i = 0; i < urlTexture.textures.Count; i++)
				{
					RawImage source = urlTexture.textures[i];
					if (!source) continue;

					mTextureDict.Remove(source);
					source.material = null;
					source.texture = urlTexture.texture;
				}
				for (int i = 0; i < urlTexture.loadingObjects.Count; i++)
				{
					ReturnLoadingObject(urlTexture.loadingObjects[i], false);
				}
				for (int i = 0; i < urlTexture.onLoaded.delegates.Count; i++)
				{
					System.Action<Texture> onLoaded = urlTexture.onLoaded.delegates[i];
					if (onLoaded != null) mCallbackDict.Remove(onLoaded);
				}

				urlTexture.onLoaded.Invoke(urlTexture.texture);

				urlTexture.textures.Clear();
				urlTexture.onLoaded.Clear();
				urlTexture.loadingObjects.Clear();
				urlTexture.loadingTextureDict.Clear();
			}

			urlTexture.loaded = true;
			urlTexture.loading = false;
		}
	}
}
