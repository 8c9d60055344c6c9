/*
 * A text console entry that also records the split source, item template, name and running count
 * of a pickup; Clear resets these after the base reset so pooled instances start empty.
 */
using System;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
	public class ConsoleItem_PickupItem : ConsoleItemText
	{
		#region Variables

		public Guid splitFrom;
		public Guid itemTemplateId;

		public string itemName;
		public int itemCount;

		#endregion

		#region Functions

		public override void Clear()
		{
			base.Clear();

			splitFrom = Guid.Empty;
			itemTemplateId = Guid.Empty;
			itemName = null;
			itemCount = 0;
		}

		#endregion
	}
}
