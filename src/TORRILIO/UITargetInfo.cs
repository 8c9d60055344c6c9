/*
 * Shows details of the local player's current target: a kill-count progress slider and a row of
 * possible drop items. Every 0.1 seconds Update reads the target from D.selfController and assigns
 * it to character. The setter acts only on a real change: it resolves the monster controller,
 * refreshes the slider and rebuilds the drop entries. Drop entries are cloned from a hidden
 * template and reused across targets rather than destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.UI;
using UnityEngine.UI;

namespace TORRILIO
{
	public class UITargetInfo : DataContainer
	{
		public static UITargetInfo instance { get; private set; }

		private Character mCharacter;
		/// <summary>
		/// Null whenever the target is not a monster; RefreshInfo and RefreshItems both branch on
		/// it.
		/// </summary>
		private MonsterController mMonster;

		public Tweener monsterTicketTweener;
		public Slider sliderKillCount;

		public UITargetInfoItem itemTemplate;
		private List<UITargetInfoItem> mItemList = new List<UITargetInfoItem>();

		private float mLastUpdatedTime;

		protected virtual void Awake()
		{
			instance = this;

			if (itemTemplate)
				itemTemplate.gameObject.SetActive(false);
		}

		protected virtual void OnEnable()
		{
			// Syncs the target as soon as the component is enabled instead of waiting for the
			// throttled Update.
			character = D.selfController && D.selfController.targetActor ? D.selfController.targetActor.character : null;
		}

		protected virtual void OnDestroy()
		{
			ClearItems();

			if (instance == this)
				instance = null;
		}

		public Character character
		{
			get
			{
				return mCharacter;
			}
			set
			{
				if (mCharacter == value)
					return;

				Character oldCharacter = mCharacter;

				mCharacter = value;

				OnChangeCharacter(oldCharacter);
			}
		}

		protected virtual void OnChangeCharacter(Character oldCharacter)
		{
			// This must be set before the two refreshes below, because both read mMonster.
			mMonster = character ? character.monsterController : null;

			RefreshInfo();
			RefreshItems();
		}

		public void PlayMonsterTicket()
		{
			if (!monsterTicketTweener)
				return;

			monsterTicketTweener.PlayClone();
		}

		public void ClearItems()
		{
			for (int i = 0; i < mItemList.Count; i++)
			{
				UITargetInfoItem item = mItemList[i];
				UIManager.Destroy(item.gameObject);
			}
			mItemList.Clear();
		}

		public void RefreshItems()
		{
			ItemDrop itemDrop = mMonster ? mMonster.dropItemSpawner : null;

			int itemCount = 0;
			if (itemDrop)
			{
				var dropList = itemDrop.spawnDataList;
				for (int i = 0; i < dropList.Count; i++)
				{
					ItemDropData data = dropList[i];
					Item item = data.item as Item;
					// Drops that are not an Item are skipped, as is gold currency on the next
					// check.
					if (!item)
						continue;

					ItemCurrency currency = item as ItemCurrency;
					if (currency && currency.currencyType == CurrencyType.Gold)
						continue;

					// Entries grow only when more are needed than already exist; earlier entries
					// are reused in order.
					if (mItemList.Count == itemCount)
						mItemList.Add(ObjectCacheManager.instance.InstantiateComponent<UITargetInfoItem>(itemTemplate, null, true));

					UITargetInfoItem itemInfo = mItemList[itemCount];
                    itemInfo.targetInfo = this;
					itemInfo.item = item;
					itemCount++;
				}
			}
			// Entries left over from a longer previous list get a null item, which makes
			// UITargetInfoItem hide them.
			for (; itemCount < mItemList.Count; itemCount++)
				mItemList[itemCount].item = null;

		}

		public void RefreshInfo()
		{
			if (!D.selfCharacter)
				return;

			if (mMonster)
			{
				if (sliderKillCount)
				{
					// A zero maximum shows a full slider and avoids dividing by zero.
					if (mMonster.maxKillCount == 0)
					{
						sliderKillCount.value = 1f;
					}
					else
					{
						int killCount = D.selfCharacter.huntingStats.GetKillCount(character.templateId);
						// Shows progress within the current cycle: 23 kills with a maximum of 10
						// gives 3, so 0.3, and exactly 20 kills gives 0.
						int rate = killCount % mMonster.maxKillCount;
						sliderKillCount.value = rate / (float)mMonster.maxKillCount;
					}
				}
			}
			else if (sliderKillCount)
				sliderKillCount.value = 0;

			this.UpdateData();
		}

		protected virtual void Update()
		{
			float updateTime = 0.1f;
			// Throttles the target check to once every 0.1 seconds of game time.
			if (mLastUpdatedTime + updateTime > Time.time)
				return;

			mLastUpdatedTime = Time.time;

			Character newTarget = (D.selfController && D.selfController.targetActor) ? D.selfController.targetActor.character : null;
			if (newTarget != character)
				character = newTarget;
		}
	}
}
