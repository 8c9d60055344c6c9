/*
 * Holds the mails of one owner and keeps them in sync with the server. While enabled, a coroutine
 * calls RefreshMailBox every refreshTime seconds. It sends a full request when no live mail is
 * held, and a check-new request otherwise. A failed response sets mNeedRefresh, which ends the
 * wait early. GetMail creates mails on demand, FromDict fills them and DeleteMail removes them;
 * each change republishes mailCount, and most also raise the static onRefreshMailBox event.
 * Setting owner hooks the owner's removal so MailManager drops this box.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using System;
using NorneFen.Network;
using NorneFen.Util;

namespace NorneFen.Mail
{
	//! DataObservable
	public class MailBox : DataContainer
	{
		/// <summary>
		/// Static, so it is shared by every mailbox; listeners compare the passed box's owner to
		/// pick their own.
		/// </summary>
		public static EventDelegates1<MailBox> onRefreshMailBox = new EventDelegates1<MailBox>();

		private ITemplateInstanceBase mOwner = null;
		public ITemplateInstanceBase owner
		{
			set
			{
				// Reassigning the same owner returns early, so the removal handler is not added
				// twice.
				if (mOwner == value)
					return;

				var oldOwner = mOwner;
				mOwner = value;
				ChangeOnwer(oldOwner);
			}
			get
			{
				return mOwner;
			}
		}

		[DataObservable] public int mailCount
		{
			get
			{
				// Computed on every read by scanning the list; mails whose leftTime is negative do
				// not count. Example: mails with 2 h, 0 s and -1 s left give 2.
				var retValue = 0;
				for (int i = 0; i < mailList.Count; i++)
				{
					if (mailList[i].leftTime >= TimeSpan.Zero)	// MUST check !!!
					{
						retValue++;
					}
				}

				return retValue;
			}
		}

		[NonSerialized]
		public List<Mail> mailList = new List<Mail>();

		//! DataObservable
		private bool mIsLoading = false;
		[DataObservable] public bool isLoading
		{
			set
			{
				this.CheckUpdateData<bool>("isLoading", ref mIsLoading, value);
			}
			get
			{
				return mIsLoading;
			}
		}

		public Mail mailPrefab;

		private bool mNeedRefresh = false;
		public float refreshTime = 60f;

		#region UGUI Event Function
		virtual protected void OnEnable()
		{
			// A refreshTime of 0 or less disables periodic refreshing entirely.
			if (refreshTime > 0)
				StartCoroutine(ProcessRefreshMailBox());
		}

		virtual protected void OnDestroy()
		{
			if (NetworkManager.instance)
			{
				NetworkManager.instance.RemoveRequestDelegate(OnResponseMailBox);
				NetworkManager.instance.RemoveRequestDelegate(OnResponseMailBoxCheckNew);
			}
		}
		#endregion

		virtual protected IEnumerator ProcessRefreshMailBox()
		{
			while (true)
			{
				RefreshMailBox();

				var elapsed = 0f;
				// Unscaled time keeps the interval running while the time scale is 0. Example:
				// with refreshTime 60 and a failed response at 5 s, the flag breaks this loop on
				// the next frame and RefreshMailBox runs again at once.
				while (elapsed < refreshTime)
				{
					yield return null;

					// if need refresh, then exit the inner loop
					if (mNeedRefresh)
						break;

					elapsed += Time.unscaledDeltaTime;
				}
			}
		}

		virtual protected void OnChangeOwner(ITemplateInstanceBase oldOwner) { }

		private void ChangeOnwer(ITemplateInstanceBase oldOwner)
		{
			if(oldOwner != null)
			{
				oldOwner.onRemovedInstance.Remove(OnRemovedOwner);
			}

			if(owner != null)
			{
				owner.onRemovedInstance.Add(OnRemovedOwner);
			}
		}

		virtual protected void OnRemovedOwner(ITemplateInstanceBase owner)
		{
			if (MailManager.instance)
				MailManager.instance.RemoveMailBox(owner);
		}

		/// <summary>
		/// Returns the first mail with this id; otherwise it instantiates one from mailPrefab under
		/// this transform, links it to this box and appends it, so looking up an unknown id always
		/// creates a mail.
		/// </summary>
		public Mail GetMail(System.Guid mailId, bool add = false)
		{
			for (int i = 0; i < mailList.Count; i++)
			{
				var data = mailList[i];
				if (data && data.mailId == mailId)
				{
					return data;
				}
			}

			var newMail = mailPrefab.Instantiate();
			newMail.transform.SetParent(transform);
			newMail.mailBox = this;
			newMail.mailId = mailId;
			mailList.Add(newMail);

			this.UpdateData("mailCount", mailCount);

			return newMail;
		}

		/// <summary>
		/// Removes only the first mail with this id and raises Mail.onDeleteMail before destroying
		/// it, so listeners can still match the reference. The refresh event and the delete request
		/// go out even when no mail matched. The returned log stays dummyLog unless the owner
		/// writes a system log.
		/// </summary>
		public NetworkSystemLog DeleteMail(System.Guid mailId, string logMessage, bool sendPacket = true, bool destroy = true)
		{
			// log
			var log = TemplateInstanceExtension.dummyLog;

			for (int i = 0; i < mailList.Count; i++)
			{
				var data = mailList[i];
				if (data && data.mailId == mailId)
				{
					if (owner != null && owner.useSystemLog && string.IsNullOrEmpty(logMessage) == false)
						log = owner.AddSystemLog(NetworkSystemLogLevel.Information, logMessage, string.Empty, new string[] { "SendPacket", sendPacket.ToString(), "Destroy", destroy.ToString() }).AddLogValues(data, "Mail");

					mailList.RemoveAt(i--);

					Mail.onDeleteMail.Invoke(data);
					if (destroy)
						GameObject.Destroy(data.gameObject);

					break;
				}
			}

			onRefreshMailBox.Invoke(this);

			if (sendPacket)
			{
				MailDeleteRequest.Send(mailId, owner);
			}

			this.UpdateData("mailCount", mailCount);

			return log;
		}

		#region loading computed data
		public void FromDict(Dictionary<string, object> mailList)
		{
			if (mailList == null)
				return;

			foreach (var pair in mailList)
			{
				// Each key must be a Guid string, because the constructor throws on a malformed
				// key. The empty Guid, and values that are not string dictionaries, are logged and
				// skipped.
				var mailUid = new System.Guid(pair.Key);
				var mailData = pair.Value as Dictionary<string, string>;

				// sanity check
				if (mailUid == System.Guid.Empty || mailData == null)
				{
					LogMon.LogError(string.Format("MailBox.FromDict() error : parse error !!!\n{0}", JsonDotNetHelper.ToJson(mailList)));
					continue;
				}

				// get mail
				var data = GetMail(mailUid, true);
				data.FromDict(mailData);
			}
		}
		#endregion

		#region Create Mail
		public void RefreshMailBox()
		{
			mNeedRefresh = false;

			// Without an owner nothing is sent and isLoading is left unchanged.
			if (owner == null)
				return;

			isLoading = true;

			if (mailCount == 0)
			{
				MailBoxRequest.Send(owner, OnResponseMailBox);
			}
			else
			{
				MailBoxCheckNewRequest.Send(owner, OnResponseMailBoxCheckNew);
			}
		}

		virtual protected void OnResponseMailBox(RequestPacket request, ResponsePacket response)
		{
			isLoading = false;

			// Setting the flag makes the coroutine retry on the next frame instead of waiting out
			// refreshTime.
			if(response.errorCode != NetworkErrorCode.OK)
			{
				mNeedRefresh = true;
				return;
			}

			this.UpdateData("mailCount", mailCount);

			onRefreshMailBox.Invoke(this);
		}

		virtual protected void OnResponseMailBoxCheckNew(RequestPacket request, ResponsePacket response)
		{
			isLoading = false;

			if(response.errorCode != NetworkErrorCode.OK)
			{
				mNeedRefresh = true;
				return;
			}

			this.UpdateData("mailCount", mailCount);

			onRefreshMailBox.Invoke(this);
		}
		#endregion
	}
}
