using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Opens dialogs by name from the dialog prefabs it holds and keeps the open ones in order; it
	/// also shows the waiting, loading-scene and quitting indicators, which are dialogs too, and
	/// closes the top dialog on the escape key.
	/// </summary>
	public class DialogManager : ManagerBase<DialogManager>
	{
		/// <summary>
		/// Opened dialogs go under this transform; when not set, at the root of the active scene,
		/// so that a scene change ends them. The waiting, loading-scene and quitting indicators
		/// go under the manager itself, as they outlive scene changes, and so do the dialogs of
		/// keptDialogTypes.
		/// </summary>
		public Transform dialogParent;

		/// <summary>
		/// Dialog types that a manager holds across scene changes (the tutorial's overlay, which
		/// its steps keep using while the next scene loads).
		/// </summary>
		public List<string> keptDialogTypes = new List<string>();

		public List<DialogBase> dialogPrefabs = new List<DialogBase>();

		[DialogType]
		public string commonDialogType = string.Empty;

		[DialogType]
		public string waitingDialogType = string.Empty;
		/// <summary>
		/// Seconds a waiting key lasts when StartWaiting is given no time of its own.
		/// </summary>
		public float maxWaitingTime = 10f;

		[DialogType]
		public string loadingSceneDialogType = string.Empty;

		[DialogType]
		public string quittingDialogType = string.Empty;
		/// <summary>
		/// Shows the quitting dialog while the app prepares to quit.
		/// </summary>
		public bool useQuittingDialog = true;

		/// <summary>
		/// While false the escape key closes no dialog.
		/// </summary>
		public bool _closeOnEscape = true;

		/// <summary>
		/// Time.time of the frame in which the escape key was taken by a dialog, so that other
		/// handlers of the key can skip that frame.
		/// </summary>
		public float escapeProcessedTime { get; private set; }

		public DialogBase waitingDialog { get; private set; }
		public DialogBase quittingDialogInstance { get; private set; }

		public bool isWaiting { get { return mWaitingKeys.Count > 0; } }
		public bool isLoadingScene { get { return mLoadingSceneKeys.Count > 0; } }

		/// <summary>
		/// The latest opened dialog that is not closing.
		/// </summary>
		public DialogBase topDialog
		{
			get
			{
				for (int i = mDialogs.Count - 1; i >= 0; i--)
				{
					if (mDialogs[i] && !mDialogs[i].closeCalled)
						return mDialogs[i];
				}
				return null;
			}
		}

		/// <summary>
		/// True while a modal dialog is open.
		/// </summary>
		public bool isModal
		{
			get
			{
				for (int i = 0; i < mDialogs.Count; i++)
				{
					if (mDialogs[i] && !mDialogs[i].closeCalled && mDialogs[i].modal)
						return true;
				}
				return false;
			}
		}

		private Dictionary<string, DialogBase> mDialogDict;
		private List<DialogBase> mDialogs = new List<DialogBase>();
		/// <summary>
		/// Waiting key to the unscaled time it runs out at.
		/// </summary>
		private Dictionary<string, float> mWaitingKeys = new Dictionary<string, float>();
		private List<string> mTempKeys = new List<string>();
		private HashSet<string> mLoadingSceneKeys = new HashSet<string>();
		private DialogBase mLoadingSceneDialog;

		private Dictionary<string, DialogBase> dialogDict
		{
			get
			{
				// Built on first use; a duplicated name keeps the first prefab.
				if (mDialogDict == null)
				{
					mDialogDict = new Dictionary<string, DialogBase>();
					for (int i = 0; i < dialogPrefabs.Count; i++)
					{
						DialogBase dialog = dialogPrefabs[i];
						if (!dialog || string.IsNullOrEmpty(dialog.dialogType))
							continue;
						if (mDialogDict.ContainsKey(dialog.dialogType))
							LogMon.LogError("DialogManager.get_dialogDict error : duplicated dialog (" + dialog.dialogType + ") !!!", dialog);
						else
							mDialogDict.Add(dialog.dialogType, dialog);
					}
				}
				return mDialogDict;
			}
		}

		#region UGUI Event Functions
		protected override void Awake()
		{
			base.Awake();

			escapeProcessedTime = -1f;
		}

		public override void OnPostAwake()
		{
			base.OnPostAwake();

			AppManager.onChangeAppStatus.Add(OnChangedAppStatus);
		}

		protected virtual void OnDestroy()
		{
			AppManager.onChangeAppStatus.Remove(OnChangedAppStatus);
		}

		protected virtual void Update()
		{
			UpdateWaiting();

			if (Input.GetKeyDown(KeyCode.Escape) && _closeOnEscape)
			{
				DialogBase dialog = topDialog;
				if (dialog)
				{
					// The key counts as taken whenever a dialog is open, even one that stays.
					escapeProcessedTime = Time.time;
					if (dialog.closeOnEscape)
						dialog.CloseDialog();
				}
			}
		}
		#endregion

		#region Open
		private DialogBase GetDialogPrefab(string dialogType)
		{
			DialogBase prefab;
			if (string.IsNullOrEmpty(dialogType) || !dialogDict.TryGetValue(dialogType, out prefab))
				return null;
			return prefab;
		}

		public T OpenDialog<T>(string dialogType) where T : DialogBase
		{
			return OpenDialog<T>(dialogType, null);
		}

		/// <summary>
		/// Null when there is no dialog of that name or it is not a T.
		/// </summary>
		public T OpenDialog<T>(string dialogType, Transform parent) where T : DialogBase
		{
			DialogBase dialog = _OpenDialog(dialogType, parent);
			T t = dialog as T;
			if (dialog && !t)
			{
				LogMon.LogError("DialogManager.OpenDialog() error : dialog (" + dialogType + ") is not " + typeof(T).Name + " !!!", dialog);
				dialog.CloseDialog();
			}
			return t;
		}

		/// <summary>
		/// Opens the dialog named by commonDialogType.
		/// </summary>
		public DlgCommon OpenCommonDialog()
		{
			return OpenDialog<DlgCommon>(commonDialogType);
		}

		public DialogBase _OpenDialog(string dialogType)
		{
			return _OpenDialog(dialogType, null);
		}

		/// <summary>
		/// A parent inside another dialog makes that dialog the new one's parent dialog.
		/// </summary>
		public DialogBase _OpenDialog(string dialogType, Transform parent)
		{
			DialogBase prefab = GetDialogPrefab(dialogType);
			if (!prefab)
			{
				LogMon.LogError("DialogManager._OpenDialog() error : no dialog (" + dialogType + ") !!!", this);
				return null;
			}

			return _OpenDialog(prefab, dialogType, parent);
		}

		public DialogBase _OpenDialog(DialogBase prefab)
		{
			return _OpenDialog(prefab, prefab ? prefab.dialogType : null, null);
		}

		public DialogBase _OpenDialog(DialogBase prefab, string dialogType, Transform parent = null)
		{
			if (!prefab)
			{
				LogMon.LogError("DialogManager._OpenDialog() error : no dialog prefab (" + dialogType + ") !!!", this);
				return null;
			}

			if (debug)
				LogMon.Log("DialogManager._OpenDialog() : " + dialogType);

			bool kept = dialogType == waitingDialogType || dialogType == loadingSceneDialogType || dialogType == quittingDialogType || keptDialogTypes.Contains(dialogType);
			DialogBase dialog = kept ? Instantiate(prefab, transform) : dialogParent ? Instantiate(prefab, dialogParent) : Instantiate(prefab);
			dialog.dialogType = dialogType;
			if (!dialog.gameObject.activeSelf)
				dialog.gameObject.SetActive(true);
			dialog.transform.SetAsLastSibling();

			if (parent)
				dialog.SetParent(parent.GetComponentInParent<DialogBase>());

			mDialogs.RemoveAll(d => !d || d.closeCalled);
			mDialogs.Add(dialog);
			return dialog;
		}

		/// <summary>
		/// Closes every open dialog but the waiting, loading-scene and quitting indicators, which
		/// follow their own keys.
		/// </summary>
		public void CloseAllDialogs()
		{
			var dialogs = mDialogs.ToArray();
			for (int i = dialogs.Length - 1; i >= 0; i--)
			{
				DialogBase dialog = dialogs[i];
				if (!dialog || dialog == waitingDialog || dialog == mLoadingSceneDialog || dialog == quittingDialogInstance)
					continue;
				dialog.CloseDialog();
			}
		}
		#endregion

		#region Waiting
		/// <summary>
		/// Shows the waiting dialog until every key is ended. A key ends by itself after
		/// maxWaitingTime seconds, never when 0 is given, after the manager's maxWaitingTime when
		/// below 0.
		/// </summary>
		public void StartWaiting(string key, float maxWaitingTime = -1f)
		{
			if (maxWaitingTime < 0f)
				maxWaitingTime = this.maxWaitingTime;

			if (debug)
				LogMon.Log("DialogManager.StartWaiting() : " + key + ", " + maxWaitingTime);

			mWaitingKeys[key ?? string.Empty] = maxWaitingTime > 0f ? Time.unscaledTime + maxWaitingTime : float.PositiveInfinity;

			if (!waitingDialog && !string.IsNullOrEmpty(waitingDialogType))
			{
				waitingDialog = _OpenDialog(waitingDialogType);
				if (waitingDialog)
					waitingDialog.onCloseDialog.Add(OnCloseWaitingDialog);
			}
		}

		/// <summary>
		/// An empty key ends every key.
		/// </summary>
		public void EndWaiting(string key)
		{
			if (debug)
				LogMon.Log("DialogManager.EndWaiting() : " + key);

			if (string.IsNullOrEmpty(key))
				mWaitingKeys.Clear();
			else
				mWaitingKeys.Remove(key);

			RefreshWaitingDialog();
		}

		private void UpdateWaiting()
		{
			if (mWaitingKeys.Count == 0)
				return;

			mTempKeys.Clear();
			foreach (var pair in mWaitingKeys)
			{
				if (pair.Value <= Time.unscaledTime)
					mTempKeys.Add(pair.Key);
			}
			if (mTempKeys.Count == 0)
				return;

			for (int i = 0; i < mTempKeys.Count; i++)
			{
				LogMon.LogWarning("DialogManager.UpdateWaiting() warning : waiting (" + mTempKeys[i] + ") timed out !!!");
				mWaitingKeys.Remove(mTempKeys[i]);
			}
			mTempKeys.Clear();

			RefreshWaitingDialog();
		}

		private void RefreshWaitingDialog()
		{
			if (mWaitingKeys.Count > 0 || !waitingDialog)
				return;

			DialogBase dialog = waitingDialog;
			waitingDialog = null;
			dialog.onCloseDialog.Remove(OnCloseWaitingDialog);
			dialog.CloseDialog();
		}

		/// <summary>
		/// A waiting dialog closed by the user, with the escape key, ends the waiting.
		/// </summary>
		private void OnCloseWaitingDialog(DialogBase dialog)
		{
			if (dialog != waitingDialog)
				return;

			waitingDialog = null;
			mWaitingKeys.Clear();
		}
		#endregion

		#region Loading Scene
		public void StartLoadingScene(string key)
		{
			if (debug)
				LogMon.Log("DialogManager.StartLoadingScene() : " + key);

			mLoadingSceneKeys.Add(key ?? string.Empty);

			if (!mLoadingSceneDialog && !string.IsNullOrEmpty(loadingSceneDialogType))
			{
				mLoadingSceneDialog = _OpenDialog(loadingSceneDialogType);
				if (mLoadingSceneDialog)
				{
					// The loading dialog ends when its keys do, not by the escape key.
					mLoadingSceneDialog.closeOnEscape = false;
					mLoadingSceneDialog.onCloseDialog.Add(OnCloseLoadingSceneDialog);
				}
			}
		}

		/// <summary>
		/// An empty key ends every key.
		/// </summary>
		public void EndLoadingScene(string key = "")
		{
			if (debug)
				LogMon.Log("DialogManager.EndLoadingScene() : " + key);

			if (string.IsNullOrEmpty(key))
				mLoadingSceneKeys.Clear();
			else
				mLoadingSceneKeys.Remove(key);

			if (mLoadingSceneKeys.Count > 0 || !mLoadingSceneDialog)
				return;

			DialogBase dialog = mLoadingSceneDialog;
			mLoadingSceneDialog = null;
			dialog.onCloseDialog.Remove(OnCloseLoadingSceneDialog);
			dialog.CloseDialog();
		}

		private void OnCloseLoadingSceneDialog(DialogBase dialog)
		{
			if (dialog == mLoadingSceneDialog)
				mLoadingSceneDialog = null;
		}
		#endregion

		#region Quitting
		protected virtual void OnChangedAppStatus(AppManager.Status oldStatus, AppManager.Status newStatus)
		{
			if (newStatus == AppManager.Status.PreparingQuit)
			{
				if (useQuittingDialog && !quittingDialogInstance && !string.IsNullOrEmpty(quittingDialogType))
				{
					quittingDialogInstance = _OpenDialog(quittingDialogType);
					if (quittingDialogInstance)
						quittingDialogInstance.closeOnEscape = false;
				}
			}
			else if (newStatus == AppManager.Status.Normal && quittingDialogInstance)
			{
				quittingDialogInstance.CloseDialog();
				quittingDialogInstance = null;
			}
		}
		#endregion
	}
}
