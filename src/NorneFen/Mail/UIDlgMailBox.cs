/*
 * Dialog listing the mails of one owner's mailbox as UIMail rows. Setting owner publishes the
 * matching mailbox and asks it to refresh. When any mailbox raises onRefreshMailBox, the rows are
 * rebuilt only if that box belongs to this dialog's owner.
 */
using UnityEngine;
using UnityEngine.UI;
using NorneFen.UI;
using System.Collections.Generic;

namespace NorneFen.Mail
{
	//! DataObservable
	public class UIDlgMailBox : DlgCommon
	{
		private ITemplateInstanceBase mOwner = null;
		[DataObservable] public ITemplateInstanceBase owner
		{
			set
			{
				if (mOwner == value)
					return;

				mOwner = value;
				OnChangeOwner();
			}
			get
			{
				return mOwner;
			}
		}

		[DataObservable] public MailBox mailBox
		{
			get
			{
				// Looked up on each read without creating, so it stays null until MailManager
				// already holds a box for this owner.
				return owner == null ? null : MailManager.instance.GetMailBox(owner);
			}
		}

		public UIMail mailPrefab;

		private List<UIMail> mMailList = new List<UIMail>();

		#region UGUI Event Function
		override protected void Awake()
		{
			base.Awake();

			// The prefab serves only as a template, so its own object is hidden.
			if (mailPrefab)
				mailPrefab.gameObject.SetActive(false);

			MailBox.onRefreshMailBox.Add(OnRefreshMailBox);
		}

		override protected void OnDestroy()
		{
			base.OnDestroy();

			MailBox.onRefreshMailBox.Remove(OnRefreshMailBox);

			Clear(true);
		}

		virtual protected void OnChangeOwner()
		{
			this.UpdateData("mailBox", mailBox);

			CheckNewMail();
		}

		virtual protected void OnRefreshMailBox(MailBox mailBox)
		{
			if (mailBox.owner == owner)
				RefreshMailBox();
		}
		#endregion

		public void CheckNewMail()
		{
			var mailBox = this.mailBox;
			if (!mailBox)
				return;

			mailBox.RefreshMailBox();
		}

		/// <summary>
		/// Rebuilds from scratch: it clears all rows, then takes one active row per live mail from
		/// the object cache, with no parent given.
		/// </summary>
		public void RefreshMailBox()
		{
			// α clear
			Clear();

			var mailBox = this.mailBox;
			if (!mailBox || !mailPrefab)
				return;

			for (int i = 0; i < mailBox.mailList.Count; i++)
			{
				var mail = mailBox.mailList[i];
				if (!mail)
					continue;

				var uiMail = ObjectCacheManager.instance.InstantiateComponent<UIMail>(mailPrefab, null);
				uiMail.gameObject.SetActive(true);

				uiMail.mail = mail;

				mMailList.Add(uiMail);
			}
		}

		public void Clear(bool isBeingDestroyed = false)
		{
			for (int i = 0; i < mMailList.Count; i++)
			{
				if (!mMailList[i].gameObject)
					continue;

				// Rows are destroyed only while an ObjectCacheManager instance still exists; the
				// list is emptied either way.
				if (ManagerBase<ObjectCacheManager>.instance)
					UIManager.Destroy(mMailList[i].gameObject);
			}

			mMailList.Clear();
		}
	}
}
