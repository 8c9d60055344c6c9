/*
 * Dialog showing one mail, with an optional item view for its attachment. Assigning mail rebuilds
 * the item view and refreshes bindings. The dialog closes itself when Mail.onDeleteMail reports
 * its mail, including after its own DeleteMail.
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
	public class UIDlgMail : DlgCommon
	{
		private Mail mMail = null;
		[DataObservable] public Mail mail
		{
			set
			{
				// Read before the update so OnChangedMail receives the previous mail.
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

		[EditorButton("SetExpire", "", "", false, 0f, true, true)] public bool setExpire;

		#region UGUI Event Function
		override protected void Awake()
		{
			base.Awake();

			Mail.onDeleteMail.Add(OnDeleteMail);
		}

		override protected void OnDestroy()
		{
			base.OnDestroy();

			if (mUiItem)
			{
				UIManager.Destroy(mUiItem.gameObject);
				mUiItem = null;
			}

			Mail.onDeleteMail.Remove(OnDeleteMail);
		}

		virtual protected void OnDeleteMail(Mail mail)
		{
			// Closes on deletion from any source, including UIMail.DeleteMail.
			if (mail == this.mail)
			{
				CloseDialog();
			}
		}
		#endregion

		#region 
		/// <summary>
		/// Editor helper: moves expiry to ten seconds from now and asks the mail to recheck it.
		/// </summary>
		public void SetExpire()
		{
			if (mail)
			{
				mail.expireTime = Clock.UtcNow.AddSeconds(10);
				mail.CheckExpiration();
			}
		}
		#endregion

		#region Methodss
		virtual protected void OnChangedMail(Mail oldMail) { }

		private void ChangedMail(Mail oldMail)
		{
			RefreshMail();

			OnChangedMail(oldMail);
		}

		/// <summary>
		/// The previous item view is destroyed first, so at most one exists. A new one is built
		/// only when the mail has an attached item and both uiItemType and uiItemParent are set.
		/// </summary>
		public void RefreshMail()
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

			// update
			this.UpdateData();
		}

		public void DeleteMail()
		{
			if (!mail)
				return;

			if (!mail.mailBox)
			{
				LogMon.LogError(string.Format("UIDlgMail.DeleteMail() error : mail ({0}) has no mailBox !!!", mail.mailId));
				return;
			}

			// Uses the default arguments, so the delete request is sent and the mail object is
			// destroyed.
			mail.mailBox.DeleteMail(mail.mailId, "Mail.Delete");
		}
		#endregion
	}
}
