/*
 * Represents one mail item, filled from a string dictionary by passing it through JSON into the
 * fields that carry JSON names. An attachment is a template found by type and id, plus a count;
 * ReceiveAttachment adds that many of the item to a bag and can record a system log. Each FromDict
 * restarts an expiration coroutine that waits until expireTime, measured in UTC, and then asks the
 * owning MailBox to delete the mail. The Test buttons run the same dictionary conversion through a
 * private dictionary.
 */
using UnityEngine;
using System;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using NorneFen;
using NorneFen.Network;
using NorneFen.GDK;
using NorneFen.UI;

using DictionarySS	= System.Collections.Generic.Dictionary<string, string>;
using DictionarySO	= System.Collections.Generic.Dictionary<string, object>;
using DictionarySL	= System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<object>>;
using DictionarySD	= System.Collections.Generic.Dictionary<string, NorneFen.DataStorageValue>;

namespace NorneFen.Mail
{
	[ JsonObject(MemberSerialization.OptIn) ]
	public class Mail : DataContainer, INetworkSystemLogger
	{
		public enum SenderType
		{
			System,			// Server가 시스템에서 보낸 메일
			TemplateInstance,	// 특정 인스턴스에서 보낸 메일
		}

		MailBox		mMailBox;

		[ JsonProperty(PropertyName="MailId") ]
		[DataObservable]
		public Guid		mailId;
		[ DataObservable ]
		[ JsonProperty(PropertyName="Title") ]
		public string	title;
		[ JsonProperty(PropertyName="Message") ]
		[ DataObservable ]
		public string	message;
		[ JsonProperty(PropertyName="SendTime") ]
		[ DataObservable ]
		public DateTime	sendTime;
		[ JsonProperty(PropertyName="ExpireTime") ]
		[ DataObservable ]
		public DateTime	expireTime;

		[ DataObservable ]
		[ JsonProperty(PropertyName="SenderType") ]
		public SenderType	senderType;
		[ JsonProperty(PropertyName="SenderTemplateType", NullValueHandling=NullValueHandling.Ignore) ]
		public string	senderTemplateType;
		/// <summary>
		/// DefaultValueHandling.Ignore leaves Guid.Empty out of written JSON.
		/// </summary>
		[ JsonProperty(PropertyName="SenderInstanceId", DefaultValueHandling=DefaultValueHandling.Ignore) ]
		public Guid		senderInstanceId;
		[ DataObservable ]
		[ JsonProperty(PropertyName="SenderName", NullValueHandling=NullValueHandling.Ignore) ]
		public string	senderName;

		[ JsonProperty(PropertyName="ContentTemplateType", NullValueHandling=NullValueHandling.Ignore) ]
		public string	attachedTemplateType;
		[ JsonProperty(PropertyName="ContentTemplateId", DefaultValueHandling=DefaultValueHandling.Ignore) ]
		public Guid		attachedTemplateId;
		[ JsonProperty(PropertyName="ContentCount", DefaultValueHandling=DefaultValueHandling.Ignore) ]
		[ DataObservable ]
		public int	attachmentCount;

		Coroutine	mExpirationCoroutine;

		public static EventDelegates1<Mail>	onDeleteMail = new EventDelegates1<Mail>();

		[ DataObservable ]
		public MailBox	mailBox
		{
			get { return mMailBox; }
			set { this.CheckUpdateData("mailBox", ref mMailBox, value); }
		}

		[ DataObservable ]
		public TimeSpan leftTime
		{
			get
			{
				// Clamped at zero once expired, never negative.
				return expireTime > Clock.UtcNow ? expireTime - Clock.UtcNow : TimeSpan.Zero;
			}
		}

		[ DataObservable ]
		public bool hasAttachment
		{
			get
			{
				// All three are needed: a valid template with a count of 0 is not an attachment.
				if (string.IsNullOrEmpty(attachedTemplateType) || attachedTemplateId == Guid.Empty || attachmentCount == 0)	return false;
				return true;
			}
		}

		public ITemplateBase attachment
		{
			get
			{
				// The template is looked up again on every read.
				return TemplateGlobalManager.GetTemplate(attachedTemplateType, attachedTemplateId);
			}
		}

		public Item attachedItem
		{
			get
			{
				// Null when the attachment is not an Item.
				return attachment as Item;
			}
		}

		[EditorButton("TestToDict")]
		public bool testToDict;
		[EditorButton("TestFromDict")]
		public bool testFromDict;
		DictionarySS	mTestDict = new DictionarySS();

		public void TestToDict()
		{
			// Gives the mail an id so the test dictionary carries one.
			if (mailId == Guid.Empty)	mailId = Guid.NewGuid();
			ToDict(mTestDict);
		}

		public void TestFromDict()
		{
			FromDict(mTestDict);
		}

		protected virtual void OnFromDict(DictionarySS dict)
		{
		}

		protected virtual void OnToDict(DictionarySS dict)
		{
		}

		#region INetworkSystemLogger
		public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
		{
			systemLog.AddLogValue(key + ".MailId", mailId.ToString());
			systemLog.AddLogValue(key + ".Title", title);
			systemLog.AddLogValue(key + ".SendTime", sendTime.ToString());
			systemLog.AddLogValue(key + ".ExpireTime", expireTime.ToString());
			systemLog.AddLogValue(key + ".SenderName", senderName);

			// The attachment is logged only when its template implements the logger interface.
			INetworkSystemLogger	systemLogger = attachment as INetworkSystemLogger;
			if (systemLogger != null)
			{
				systemLog.AddLogValues(systemLogger, key + ".Attachment");
			}
		}
		#endregion

		public virtual bool ReceiveAttachment(ItemBag itemBag, out Item receivedItem, out NetworkSystemLog systemLog)
		{
			receivedItem = null;
			systemLog = null;

			Item	attachedItem = this.attachedItem;
			// Fails with both out values null when the attachment is not an Item or the count is
			// zero.
			if (!attachedItem || attachmentCount == 0)	return false;

			if (!itemBag.CanIncreaseItemCount(attachedItem.templateId, attachmentCount))
			{
				// The popup shows only when the UI, the manager and the message text exist; the
				// method fails either way.
				if (UIManager.instance && MailManager.instance && !string.IsNullOrEmpty(MailManager.instance.messageErrorItemBagSlot))
					UIManager.instance.AddPopupMessage(MailManager.instance.messageErrorItemBagSlot);
				return false;
			}

			if (!itemBag.CanIncreaseItemCount(attachedItem.templateId, attachmentCount)) 	return false;

			if (!itemBag.IncreaseItemCount(attachedItem.templateId, attachmentCount, out receivedItem))
			{
				LogMon.LogError("Mail.ReceiveAttachment() error : Item (" + attachedItem.templateName + "), ItemBag (" + itemBag.debugInfo + "), ItemBag.IncreaseItemCount() failed !!!");
				return false;
			}

			// Logging is optional: with no owner or logging turned off, systemLog stays null while
			// the method still returns true.
			if (itemBag.owner && itemBag.owner.useSystemLog)
			{
				systemLog = itemBag.owner.AddSystemLog(NetworkSystemLogLevel.Information, "Mail.ReceiveContent",
														string.Empty,
														new string[] { "MailId", mailId.ToString(),
																		"SenderType", senderType.ToString(),
																		"SenderTemplateType", string.IsNullOrEmpty(senderTemplateType) ? string.Empty : senderTemplateType,
																		"SenderId", senderInstanceId.ToString(),
																		"Sender", string.IsNullOrEmpty(senderName) ? string.Empty : senderName
																	  }
													).AddLogValues(receivedItem, "Item");
			}
			return true;
		}

		public void Send()
		{
		}

		public void CheckExpiration()
		{
			if (mExpirationCoroutine != null)
			{
				StopCoroutine(mExpirationCoroutine);
				mExpirationCoroutine = null;
			}
			// MinValue and MaxValue both mean no expiry; stopping the old coroutine first means
			// only one timer runs per mail.
			if (expireTime != DateTime.MaxValue && expireTime != DateTime.MinValue)	mExpirationCoroutine = StartCoroutine(ProcessCheckExpiration());
		}

		protected virtual IEnumerator ProcessCheckExpiration()
		{
			// The extra 0.1 second lets the clock pass expireTime, so leftTime reads zero on
			// waking.
			if (leftTime.TotalSeconds > 0.0)	yield return new WaitForSeconds((float)leftTime.TotalSeconds+0.1f);

			// Deletes only when the mail is in a box and has expired; otherwise, for example with
			// no mailBox, the error is logged and the mail stays.
			if (mailBox && leftTime == TimeSpan.Zero)	mailBox.DeleteMail(mailId, "Mail.Expire");
			else	LogMon.LogError("Mail.ProcessCheckExpiration() error : Expiration error, Mail (" + mailId + "), Title (" + title + "), ExpireTime (" + expireTime + "), UtcNow (" + Clock.UtcNow + "), SendTime (" + sendTime + ") !!!");
		}

		#region IDictionaryDataParser
		public void FromDict(DictionarySS	dict)
		{
			// The dictionary becomes a JSON object of strings, read back by the JSON names such as
			// "Title"; dates and Guids are parsed from that text.
			string	jsonValue = JsonDotNetHelper.ToJson(dict);
			JsonDotNetHelper.FromJson(this, jsonValue);
			OnFromDict(dict);
			// Restarts the timer so a new expireTime takes effect.
			CheckExpiration();
		}

		public void ToDict(DictionarySS	dict)
		{
			string	jsonValue = JsonDotNetHelper.ToJson(this);
			// The mail's JSON is read back into the caller's string dictionary, keyed by the same
			// JSON names.
			JsonDotNetHelper.FromJson(dict, jsonValue);
			OnToDict(dict);
		}
		#endregion
	}
}
