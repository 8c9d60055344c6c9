/*
 * Owns one MailBox per owner. Each box is created from mailBoxPrefab under this manager and found
 * by a linear scan of mailBoxList. Refresh calls pass straight to the boxes, and RemoveMailBox
 * destroys a box's game object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using NorneFen.Network;
using NorneFen.Util;
using NorneFen;

namespace NorneFen.Mail
{
	//! DataObservable
	public class MailManager : ManagerBase<MailManager>
	{
		[NonSerialized]
		public List<MailBox> mailBoxList = new List<MailBox>();

		public MailBox mailBoxPrefab;

		[Localization] public string messageErrorItemBagSlot = "Popup/Message/Inventory/ErrorNoSlot";

		public MailBox GetMailBox(ITemplateInstanceBase owner, bool add = false)
		{
			if (owner == null)
				return null;

			// An owner with an empty userId can still be looked up, but never gets a new box.
			if (owner.userId == System.Guid.Empty && add)
			{
				LogMon.LogError(string.Format("MailManager.GetMailBox() error : owner ({0}) is not valid !!!", owner));
				return null;
			}

			for (int i = 0; i < mailBoxList.Count; i++)
			{
				var data = mailBoxList[i];
				// Destroyed boxes still in the list test false in Unity, so they are skipped here.
				if (data && data.owner == owner)
				{
					return data;
				}
			}

			if (add == false)
				return null;

			if (debug)
				LogMon.Log(string.Format("MailManager.GetMailBox() : added MailBox - owner ({0})", owner == null ? string.Empty : owner.debugInfo));

			var retValue = mailBoxPrefab.Instantiate();
			retValue.transform.SetParent(transform);
			// Setting owner subscribes the box to the owner's removal event, which calls back into
			// RemoveMailBox.
			retValue.owner = owner;
			mailBoxList.Add(retValue);

			return retValue;
		}

		public void RefreshAllMailboxes()
		{
			for (int i = 0; i < mailBoxList.Count; i++)
			{
				var mailBox = mailBoxList[i];
				if (mailBox)
					mailBox.RefreshMailBox();
			}
		}

		/// <summary>
		/// Creates the box if missing, so refreshing a new owner also registers it.
		/// </summary>
		public void RefreshMailBox(ITemplateInstanceBase owner)
		{
			var mailBox = GetMailBox(owner, true);
			if (!mailBox)
				return;

			mailBox.RefreshMailBox();
		}

		public void RemoveMailBox(ITemplateInstanceBase owner)
		{
			if (debug)
				LogMon.Log(string.Format("MailManager.RemoveMailBox() : owner ({0})", owner == null ? string.Empty : owner.debugInfo));

			var mailBox = GetMailBox(owner, false);
			if (mailBox)
				GameObject.Destroy(mailBox.gameObject);
		}
	}
}
