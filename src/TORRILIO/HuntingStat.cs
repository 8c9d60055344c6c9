/*
 * Keeps hunting statistics for one character template: how many times it was killed and how many
 * times each item dropped, with item Guids stored as strings. The character is looked up from
 * CharacterManager by characterId and cached until the id changes. UpdateReceiveReward checks
 * whether every non-gold item in that character's drop spawner has dropped at least once, sets
 * canReceiveReward, and notifies the owning huntingStats through monsterDropRewardCount. Setting
 * isRewarded runs the same check, which then clears canReceiveReward. Instances come from
 * ObjectPoolManager, and Dispose clears every field before returning the instance to the pool.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// - 사냥 통계 캐릭터별 객체 -
	/// 처치한 횟수 + 각 아이템별 드랍횟수
	/// </summary>
	public class HuntingStat : IDataContainer
	{
		/// <summary>
		/// Owning collection. It is dereferenced without a null check whenever UpdateReceiveReward
		/// notifies, so it must be set before reward checks run.
		/// </summary>
		public HuntingStats						huntingStats;

		[JSONData]
		public Guid								characterId;

		private Character						mCharacter;

		[JSONData]
		public int								killCount;

		private bool							mIsRewarded;

		[JSONData]
		public Dictionary<string, int>			itemCounts = new Dictionary<string, int>();


		///////////////////////////////////////////////////////////////////////////////
		// global variables

		[DataObservable]
		public Character character
		{
			get
			{
				// Looks the template up again when nothing is cached or when characterId has
				// changed since the last lookup.
				if (!mCharacter || mCharacter.templateId != characterId)
				{
					mCharacter = CharacterManager.instance.GetTemplate(characterId) as Character;
				}
				return mCharacter;
			}
		}

		[DataObservable, JSONData]
		public bool isRewarded
		{
			get { return mIsRewarded; }
			set
			{
				// UpdateReceiveReward runs only when CheckUpdateData reports that the stored value
				// changed.
				if (this.CheckUpdateData("isRewarded", ref mIsRewarded, value))
					UpdateReceiveReward();
			}
		}

		public bool canReceiveReward { get; set; }


		///////////////////////////////////////////////////////////////////////////////
		// functions

		public static HuntingStat New()
		{
			return ObjectPoolManager.New<HuntingStat>(int.MaxValue);
		}

		public void Dispose()
		{
			huntingStats = null;
			characterId = Guid.Empty;
			mCharacter = null;
			killCount = 0;
			mIsRewarded = false;
			canReceiveReward = false;
			itemCounts.Clear();
			// Every field is reset before returning to the pool, so a reused instance starts with
			// no kills and no drops.
			ObjectPoolManager.Return(this);
		}

		public int AddItemCount(Guid itemId, int count)
		{
			var id = itemId.ToString();
			// Drops with an empty Guid are ignored and report 0.
			if (itemId == Guid.Empty)
				return 0;

			var _count = 0;
			var dropCount = 0;

			if (!itemCounts.TryGetValue(id, out dropCount))
			{
				_count = count;
				itemCounts.Add(id, count);
			}
			else
			{
				_count = count + dropCount;
				itemCounts[id] = _count;
			}

			// True when an item moves from no record to recorded. For example, a first drop of 3
			// gives 3 == 3 and re-checks the reward, while a later drop of 2 on top of 3 gives 5
			// != 2 and skips it.
			if (_count == count)
			{
				UpdateReceiveReward();
			}

			return _count;
		}

		public int GetItemCount(Guid itemId)
		{
			var id = itemId.ToString();
			// -1 means no drop was recorded, which is distinct from a stored count of 0.
			if (itemId == Guid.Empty)
				return -1;

			var dropCount = 0;

			if(!itemCounts.TryGetValue(id, out dropCount))
				return -1;

			return dropCount;
		}

		public float GetItemDropRate(Guid itemId)
		{
			if (itemId == Guid.Empty || killCount == 0)
				return 0.0f;

			// For example, 3 drops over 12 kills gives 0.25. An unrecorded item gives -1/12, which
			// is clamped to 0.
			var count = GetItemCount(itemId) / (float)killCount;
			return count < 0f ? 0f : count;
		}

		public bool UpdateReceiveReward()
		{
			// Once rewarded, the method only clears a pending flag and notifies, and it always
			// reports false.
			if (isRewarded)
			{
				if (canReceiveReward)
				{
					canReceiveReward = false;
					huntingStats.UpdateData("monsterDropRewardCount", huntingStats.monsterDropRewardCount);
				}
				return false;
			}

			canReceiveReward = false;

			var monster = character ? character.monsterController : null;
			var itemDropSpawner = monster ? monster.dropItemSpawner : null;
			var itemCount = 0;

			// 전리품 체크
			if (!itemDropSpawner) return false;

			for (var i = 0; i < itemDropSpawner.spawnDataList.Count; ++i)
			{
				var spawnData = itemDropSpawner.spawnDataList[i];
				var item = spawnData.item as Item;

				if (!item) continue;

				var currencyItem = item as ItemCurrency;

				// 전리품만 체크 (골드이 경우 제외)
				if (currencyItem && currencyItem.currencyType == CurrencyType.Gold) continue;
				++itemCount;
				
				// Any tracked item with a missing or zero count ends the check with
				// canReceiveReward left false and no notification.
				var count = GetItemCount(item.templateId);
				if (count <= 0)
				{
					return false;
				}
			}

			// A spawner holding only gold or non-Item entries leaves itemCount at 0, so nothing
			// becomes receivable, yet the method still notifies and returns true.
			if (itemCount > 0)
			{
				canReceiveReward = true;
			}

			huntingStats.UpdateData("monsterDropRewardCount", huntingStats.monsterDropRewardCount);

			return true;
		}
	}
}
