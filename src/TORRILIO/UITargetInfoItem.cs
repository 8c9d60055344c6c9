/*
 * One drop item row for UITargetInfo. Whenever its item changes, and every 0.1 seconds, it reads
 * the local character's hunting stats for the target and item to set the icon, the unknown flag
 * and the drop rate. It stays active only while the item, the local character and the target are
 * all present.
 */
using System;
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
	public class UITargetInfoItem : DataContainer
	{
		public UITargetInfo targetInfo;

		[DataObservable, NonSerialized]
		public Sprite iconSprite;

		[DataObservable, NonSerialized]
		public bool isUnknown = true;

		[DataObservable, NonSerialized]
		public float dropRate;

		private Item mItem;

		private float mLastUpdatedTime;

		public Item item
		{
			get
			{
				return mItem;
			}
			set
			{
				if (mItem == value)
					return;

				mItem = value;
				RefreshInfo();
			}
		}

		public void RefreshInfo()
		{
			// targetInfo must be assigned before item, since the item setter calls this and
			// dereferences targetInfo; UITargetInfo does it in that order.
			if (item && D.selfCharacter && targetInfo.character)
			{
				// An item count of -1 marks the item as not yet known, and the icon stays hidden
				// until it is known.
				this.isUnknown = D.selfCharacter.huntingStats.GetItemCount(targetInfo.character.templateId, item.templateId) == -1;
				this.iconSprite = this.isUnknown ? null : item.iconSprite;
				this.dropRate = D.selfCharacter.huntingStats.GetItemDropRate(targetInfo.character.templateId, item.templateId);

				if (!gameObject.activeSelf)
					gameObject.SetActive(true);
			}
			else
			{
				this.iconSprite = null;
				this.isUnknown = true;
				this.dropRate = 0;

				if (gameObject.activeSelf)
					gameObject.SetActive(false);
			}
			this.UpdateData();
		}

		protected virtual void Update()
		{
			float updateTime = 0.1f;
			if (mLastUpdatedTime + updateTime > Time.time)
				return;

			mLastUpdatedTime = Time.time;

			RefreshInfo();
		}
	}
}
