/*
 * Per-container load and save timestamps on Time.time, from which every state is derived. A
 * container is dirty while dirtyTime is later than saveTime and loading while loadTime is later
 * than loadedTime. Save flags collect in networkSaveFlags, move to networkSavingFlags when a save
 * starts, are cleared on success and return to pending on failure. Each Set or Reset method
 * ignores destroyed containers and records the container it was given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	public class NetworkDataStatus
	{
		public INetworkDataContainer dataContainer;

		public float loadTime;
		public float loadedTime;
		public float dirtyTime;
		public float saveTime;
		public float savedTime;
		public int savingCount;

		public List<string> networkSavingFlags = new List<string>();
		public List<string> networkSaveFlags = new List<string>();

		public bool isDirty
		{
			// E.g. saveTime 10 and dirtyTime 12 is dirty; a save stamped at 12 or later clears it.
			get { return saveTime < dirtyTime; }
		}

		/// <summary>
		/// 网络数据是否被加载
		/// </summary>
		public bool isLoaded
		{
			get { return loadedTime > 0; }
		}

		/// <summary>
		/// 网络数据是否正在被加载
		/// </summary>
		public bool isLoading
		{
			get { return loadTime > loadedTime; }
		}

		public bool isDestroyed
		{
			get { return dataContainer == null || dataContainer.isDestroyedNetworkDataContainer; }
		}

		/// <summary>
		/// 网络数据是否已经保存过
		/// </summary>
		public bool isServerData
		{
			get { return loadedTime > 0 || savedTime > 0 || savingCount > 0; }
		}

		/// <summary>
		/// 网络数据是否正在保存 
		/// </summary>
		public bool isSavingData
		{
			get { return savingCount > 0; }
		}

		/// <summary>
		/// 是否到了需要保存的时间
		/// </summary>
		public bool isTimeToSave
		{
			// Due once the scheduled time has passed, e.g. marked at 10 with delay 2 becomes due
			// at 12.
			get { return dirtyTime <= Time.time && isDirty; }
		}

		public string debugInfo
		{
			get { return ", NetworkStatus (" + (isDirty ? "dirty/" : string.Empty) + (isLoaded ? "loaded/" : string.Empty) + (isLoading ? "loading/" : string.Empty) + (isSavingData ? "saving/" : string.Empty) + ")"; }
		}

		public void Clear()
		{
			ClearNetworkFlags();

			loadTime = 0;
			loadedTime = 0;
			saveTime = 0;
			savedTime = 0;
			dirtyTime = 0;
			savingCount = 0;
		}

		/// <summary>
		/// With no flags it still records one string.Empty entry, so every dirty mark leaves at
		/// least one flag.
		/// </summary>
		public void AddNetworkFlags(params string[] flags)
		{
			if (flags.Length == 0)
			{
				AddNetworkFlag(string.Empty);
			}
			else
			{
				for (int i = 0; i < flags.Length; ++i)
				{
					AddNetworkFlag(flags[i]);
				}
			}
		}

		public void AddNetworkFlag(string flag)
		{
			if (!networkSaveFlags.Contains(flag))
				networkSaveFlags.Add(flag);
		}

		public void ClearNetworkFlags()
		{
			networkSavingFlags.Clear();
			networkSaveFlags.Clear();
		}

		public void SetLoadNetworkData(INetworkDataContainer dataContainer)
		{
			if (dataContainer.isDestroyedNetworkDataContainer)
				return;

			this.dataContainer = dataContainer;
			loadTime = Time.time;
		}

		public void SetLoadedNetworkData(INetworkDataContainer dataContainer)
		{
			if (dataContainer.isDestroyedNetworkDataContainer)
				return;

			this.dataContainer = dataContainer;
			loadedTime = Time.time;
		}

		/// <summary>
		/// A leftover saving flag is logged but does not stop the save. saveTime becomes now, so
		/// isDirty stays true only if dirtyTime lies later.
		/// </summary>
		public void SetSavingNetworkData(INetworkDataContainer dataContainer)
		{
			if (dataContainer.isDestroyedNetworkDataContainer)
				return;

			if (networkSavingFlags.Count > 0)
			{
				LogMon.LogError("NetworkDataContainerExtension.SetSavingNetworkData() error : saving flags is not empty, DataContainer(" + (dataContainer != null ? dataContainer.debugInfo : "null") + "), SavingFlags(" + StringBuilderExtensions.Concat(networkSavingFlags) + ") !!!");
			}

			this.dataContainer = dataContainer;
			saveTime = Time.time;
			savingCount++;
			for (int i = 0; i < networkSaveFlags.Count; ++i)
			{
				networkSavingFlags.Add(networkSaveFlags[i]);
			}
			networkSaveFlags.Clear();
		}

		public void ResetSavingNetworkData(INetworkDataContainer dataContainer, bool saved)
		{
			if (dataContainer.isDestroyedNetworkDataContainer)
				return;

			this.dataContainer = dataContainer;
			// Whatever the previous count, savingCount ends at 0, e.g. 2 becomes 1 and is then set
			// to 0.
			savingCount--;
			if (savingCount != 0)
			{
				savingCount = 0;
			}

			// Success stamps savedTime and drops the saving flags. Failure marks dirty now, so the
			// next save pass retries, and merges the saving flags back into the pending list.
			if (saved)
			{
				savedTime = Time.time;
				networkSavingFlags.Clear();
			}
			else
			{
				dirtyTime = Time.time;
				for (int i = 0; i < networkSavingFlags.Count; ++i)
				{
					AddNetworkFlag(networkSavingFlags[i]);
				}
				networkSavingFlags.Clear();
			}
		}

		/// <summary>
		/// A negative delay counts as 0. If not already dirty, it schedules at now + delay. If
		/// already dirty, it keeps the earlier time, so repeated marks never postpone a save: dirty
		/// at 12, then marked at 11 with delay 5, stays at 12.
		/// </summary>
		public void SetDirtyTime(INetworkDataContainer dataContainer, float delay)
		{
			if (dataContainer.isDestroyedNetworkDataContainer)
				return;

			this.dataContainer = dataContainer;

			// save old request	(save --> dirty) or (dirty --> send request)
			if (dirtyTime <= saveTime)
			{
				dirtyTime = Time.time + Mathf.Max(0, delay);
			}
			// save old request	(save <--> dirty) or do not send request	(dirty <--> dirty)
			else
			{
				dirtyTime = Mathf.Min(dirtyTime, Time.time + Mathf.Max(0, delay));
			}

			// When the new time equals saveTime (marked in the same frame as a save), adding 0.01
			// keeps saveTime < dirtyTime so isDirty reports true.
			if (delay >= 0 && dirtyTime == saveTime)
				dirtyTime += 0.01f;
		}
	}
} // namespace
