/*
 * One row of the mailbox list, bound to a single mail. It subscribes to Mail.onDeleteMail on Awake
 * and when taken from the object cache. It unsubscribes on destroy and on return to the cache, and
 * clears its mail there. When its mail is deleted, the row drops the reference, which rebuilds it
 * empty. ReadMail opens a UIDlgMail for the mail, and DeleteMail hands the deletion to the mail's
 * box.
 */
#pragma warning disable 0649

using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using NorneFen.UI;
using NorneFen.GDK;

namespace NorneFen.Mail
{
	//! DataObservable
	public class UIMail : DataContainer
	{
		[DialogType] public string readMailDialogType;

		private Mail mMail = null;
		[DataObservable] public Mail mail
		{
			set
			{
				var oldValue = mail;

				if (this.CheckUpdateData<Mail>("mail", ref mMail, value))
				{
					// changed
					ChangedMail(oldValue);
				}
			}
			get
			{
				return mMail;
			}
		}

		public Transform uiItemParent;
		public string uiItemType;
		protected UIItem mUiItem;

		#region UGUI Event Function
		virtual protected void Awake()
		{
			Mail.onDeleteMail.Add(OnDeleteMail);
		}

		virtual protected void OnDestroy()
		{
			Mail.onDeleteMail.Remove(OnDeleteMail);
		}
		#endregion

		#region ObjectCache
		virtual protected void InstantiateFromCache()
		{
			Mail.onDeleteMail.Add(OnDeleteMail);
		}

		virtual protected void OnReturnToCache()
		{
			// Clearing the mail here destroys the attachment view before the row goes back to the
			// pool.
			mail = null;

			Mail.onDeleteMail.Remove(OnDeleteMail);
		}
		#endregion

		#region Event Function
		virtual protected void OnDeleteMail(Mail mail)
		{
			if (mail == this.mail)
			{
				this.mail = null;
			}
		}
		#endregion

		#region Methods
		virtual protected void OnChangedMail(Mail oldMail) { }

		/// <summary>
		/// Order matters: the old item view is destroyed, and a new one is built if the mail has an
		/// attachment and uiItemType and uiItemParent are set. OnChangedMail then runs before the
		/// bindings refresh.
		/// </summary>
		private void ChangedMail(Mail oldMail)
		{
			// α clear
			if (mUiItem)
			{
				UIManager.Destroy(mUiItem.gameObject);
				mUiItem = null;
			}

			// instantiate ui???
			if (mail && mail.attachedItem &&
				string.IsNullOrEmpty(uiItemType) == false && uiItemParent)
			{
				mUiItem = ManagerBase<UIManager>.instance.InstantiateUiTemplate<UIItem>(uiItemType, uiItemParent);
				if (mUiItem)
				{
					mUiItem.item = mail.attachedItem;
					mUiItem.itemCount = mail.attachmentCount;
				}
			}

			// changed
			OnChangedMail(oldMail);

			// update
			this.UpdateData();
		}

		public void ReadMail()
		{
			// Does nothing without a mail or a dialog type, or when the dialog fails to open.
			if (!mail || string.IsNullOrEmpty(readMailDialogType))
				return;

			var dlg = ManagerBase<DialogManager>.instance.OpenDialog<UIDlgMail>(readMailDialogType, null);
			if (!dlg)
				return;

			dlg.mail = mail;
		}

		public void DeleteMail()
		{
			if (!mail)
				return;

			if (!mail.mailBox)
			{
				LogMon.LogError(string.Format("UIMail.DeleteMail() error : mail ({0}) has no mailBox !!!", mail.mailId));
				return;
			}

			mail.mailBox.DeleteMail(mail.mailId, "Mail.Delete");
		}
		#endregion
	}
}
