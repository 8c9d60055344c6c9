/*
 * One timed spawn entry. Refresh copies the icon, the background and the boss and mimic flags from
 * the spawn data, then calls RefreshInfo. RefreshInfo sets isSpawned and the countdown text. While
 * the entry is enabled, a coroutine re-runs RefreshInfo every second. Observable properties write
 * through CheckUpdateData into their backing fields.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using NorneFen;
using NorneFen.Util;

namespace TORRILIO
{
	public class UITimedSpawnMonster : DataContainer
	{
		[NonSerialized]
		public TimedSpawnData spawnData;
		[DataObservable] public Sprite monsterIcon;
		[DataObservable] public Sprite monsterBG;
		[DataObservable]
		public string spawnInfo
		{
			get
			{
				return mSpawnInfo;
			}
			set
			{
				this.CheckUpdateData("spawnInfo", ref mSpawnInfo, value);
			}
		}
		string mSpawnInfo = string.Empty;
		
		[DataObservable]
		public bool isMimic
		{
			get
			{
				return mIsMimic;
			}
			set
			{
				this.CheckUpdateData("isMimic", ref mIsMimic, value);
			}
		}
		bool mIsMimic = true;
		
		[DataObservable]
		public bool isBoss
		{
			get
			{
				return mIsBoss;
			}
			set
			{
				this.CheckUpdateData("isBoss", ref mIsBoss, value);
			}
		}
		bool mIsBoss = true;
		bool mIsSpawned = false;
		
		[DataObservable]
		public bool isSpawned
		{
			get
			{
				return mIsSpawned;
			}
			set
			{
				this.CheckUpdateData("isSpawned", ref mIsSpawned, value);
			}
		}
		
		void Start()
		{
		}

		StringBuilder sb = new StringBuilder();


		private void OnEnable()
		{
			// Unity stops coroutines when an object is disabled, so each enable starts a fresh
			// loop, and stopping first prevents running two at once.
			StopAllCoroutines();
			StartCoroutine(ProcessRefreshInfo());
		}

		public void Refresh()
		{
			if(spawnData == null || spawnData.spawnCharacter == null)
			{
				this.monsterIcon = null;
				this.monsterBG = null;
				this.isBoss = true;
				this.isMimic = true;
				this.isSpawned = false;
			}else
			{
				this.monsterIcon = spawnData.spawnCharacter.smallIcon;
				this.monsterBG = spawnData.spawnCharacter.timeMonsterBGSprite;
				this.isBoss = spawnData.isBoss;
				this.isMimic = spawnData.isMimic;
			}

			RefreshInfo();
		}

		public void RefreshInfo()
		{
			// The builder is reused to avoid allocating one on every one-second refresh.
			sb.Length = 0;
			// A countdown is shown only when no monster is alive and a next spawn is scheduled;
			// DateTime.MaxValue means none is scheduled, which counts as spawned with empty text.
			if(spawnData.monsters.Count == 0 && spawnData.nextSpawnTime != DateTime.MaxValue)
			{
				this.isSpawned = false;
				sb.Append(NorneFen.Util.Generic.ToString(spawnData.nextSpawnTime - Clock.Now));
			}else
			{
				this.isSpawned = true;
			}
			this.spawnInfo = sb.ToString_GC();
			this.UpdateData("spawnInfo", this.spawnInfo);
		}

		IEnumerator ProcessRefreshInfo()
		{
			while(true)
			{
				yield return new WaitForSeconds(1f);
				// The entry may be enabled before spawnData is assigned, as UITimedSpawnList does
				// when it clones and activates it, so ticks are skipped until the data arrives.
				if(spawnData != null)
					RefreshInfo();
			}
		}
	}
}
