using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Base of every dialog that DialogManager opens from its prefabs: it closes once, with its
	/// child dialogs, tells the listeners of onCloseDialog and is destroyed.
	/// </summary>
	public class DialogBase : DataContainer
	{
		/// <summary>
		/// The name DialogManager opens this prefab by.
		/// </summary>
		public string dialogType = string.Empty;

		/// <summary>
		/// The escape key closes the dialog while it is on top.
		/// </summary>
		public bool closeOnEscape = true;

		/// <summary>
		/// The dialog closes when the dialog it was opened from closes.
		/// </summary>
		public bool closeWithParent = true;

		/// <summary>
		/// While the dialog is open DialogManager.isModal is true, which blocks input to the world.
		/// </summary>
		public bool modal = true;

		[System.NonSerialized]
		public object userData;

		public EventDelegates1<DialogBase> onCloseDialog = new EventDelegates1<DialogBase>();

		public bool closeCalled { get; private set; }
		public bool isDestroying { get; private set; }
		public DialogBase parentDialog { get; private set; }

		private bool mOnCloseCalled;
		private List<DialogBase> mChildDialogs = new List<DialogBase>();

		#region UGUI Event Functions
		protected virtual void Awake()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDestroy()
		{
			isDestroying = true;

			// A dialog destroyed without CloseDialog (scene change, parent destroyed) still gets
			// its close handling once, and takes its child dialogs with it.
			if (!mOnCloseCalled)
				CloseChildDialogs();
			CallCloseDialog();
		}
		#endregion

		/// <summary>
		/// Links this dialog to the dialog it was opened from, so it closes with it when
		/// closeWithParent is set.
		/// </summary>
		public void SetParent(DialogBase parent)
		{
			if (parentDialog)
				parentDialog.mChildDialogs.Remove(this);

			parentDialog = parent == this ? null : parent;

			if (parentDialog)
				parentDialog.mChildDialogs.Add(this);
		}

		public void CloseDialog()
		{
			CloseDialog(null);
		}

		/// <summary>
		/// Runs process first when one is given, then closes and destroys the dialog. Later calls
		/// do nothing.
		/// </summary>
		public virtual void CloseDialog(IEnumerator process, bool closeChildren = true)
		{
			if (closeCalled)
				return;
			closeCalled = true;

			if (closeChildren)
				CloseChildDialogs();

			if (process != null && isActiveAndEnabled)
				StartCoroutine(ProcessCloseDialog(process));
			else
				EndCloseDialog();
		}

		/// <summary>
		/// Called once when the dialog closes or is destroyed; isDestroying tells which.
		/// </summary>
		protected virtual void OnCloseDialog()
		{
		}

		/// <summary>
		/// A hook for tests that drive an open dialog; the base does nothing.
		/// </summary>
		public virtual IEnumerator ProcessDialogTest()
		{
			yield break;
		}

		private IEnumerator ProcessCloseDialog(IEnumerator process)
		{
			yield return process;

			EndCloseDialog();
		}

		private void EndCloseDialog()
		{
			CallCloseDialog();

			if (!isDestroying)
				Destroy(gameObject);
		}

		private void CloseChildDialogs()
		{
			// Copied, because a closing child removes itself from the list.
			var children = mChildDialogs.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				if (children[i] && children[i].closeWithParent)
					children[i].CloseDialog();
			}
		}

		private void CallCloseDialog()
		{
			if (mOnCloseCalled)
				return;
			mOnCloseCalled = true;

			SetParent(null);
			// Children that stay open are no longer linked to this dialog.
			for (int i = 0; i < mChildDialogs.Count; i++)
			{
				if (mChildDialogs[i])
					mChildDialogs[i].parentDialog = null;
			}
			mChildDialogs.Clear();

			OnCloseDialog();
			onCloseDialog.Invoke(this);
		}
	}
}
