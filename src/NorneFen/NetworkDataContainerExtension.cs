/*
 * Static scheduler for network-backed data containers, built on two queues: dirty containers
 * waiting to save and containers waiting for a load. MakeDirty updates a container's
 * NetworkDataStatus and queues it. Two endless coroutines, started on NetworkManager by
 * StartNetworkCoroutines, poll the queues once per frame: the save loop asks each dirty container
 * to save, and the load loop re-sends loads after a delay, up to a retry cap. Flush helpers move
 * dirty times to now and can wait for pending requests to finish. Each queue is a set or
 * dictionary for lookup plus a list for ordered iteration, and the two must change together.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using NorneFen.Network;


namespace NorneFen 
{
	public static class NetworkDataContainerExtension
	{
		#region fields

		/// <summary>
		/// The set answers Contains quickly, and the list gives a stable index order that loops can
		/// prune while iterating.
		/// </summary>
		static HashSet<INetworkDataContainer> mDirtyContainerDict = new HashSet<INetworkDataContainer>();
		static List<INetworkDataContainer> mDirtyContainerList = new List<INetworkDataContainer>();

		/// <summary>
		/// Seconds, on realtimeSinceStartup, that must pass after a load send before the load loop
		/// tries again.
		/// </summary>
		public const float LOAD_SEND_DELAY = 3.0f;
		/// <summary>
		/// Send count at which the load loop logs a failure and starts the count over.
		/// </summary>
		public const int LOAD_RETRY_COUNT = 10;

		/// <summary>
		/// Last send time, sends so far, and the callbacks passed on to LoadNetworkData.
		/// </summary>
		public struct LoadingInfo
		{
			public float sendTime;
			public int sendCount;
			public Action<RequestPacket, ResponsePacket>[] onResponses;

			public LoadingInfo(float sendTime, int sendCount, Action<RequestPacket, ResponsePacket>[] onResponses)
			{
				this.sendTime = sendTime;
				this.sendCount = sendCount;
				this.onResponses = onResponses;
			}
		}

		static Dictionary<INetworkDataContainer, LoadingInfo> mLoadingContainerDict = new Dictionary<INetworkDataContainer, LoadingInfo>();
		static List<INetworkDataContainer> mLoadingContainerList = new List<INetworkDataContainer>();

		public static Coroutine mSaveCoroutine { get; private set; }
		public static Coroutine mLoadCoroutine { get; private set; }

		/// <summary>
		/// Successful saves allowed in one frame before the save loop yields.
		/// </summary>
		public const int SAVE_COUNT_PER_TICK = 10;

		#endregion

		#region network data container

		/// <summary>
		/// Empty when the data class has no branch attribute.
		/// </summary>
		public static string GetNetworkBranchName(this INetworkDataContainer dataContainer)
		{
			NetworkDataContainerBranchAttribute attribute = dataContainer.DataClass().networkBranch;
			return attribute == null ? string.Empty : attribute.branchName;
		}

		/// <summary>
		/// Takes the container out of both queues and zeroes its status times and flags.
		/// </summary>
		public static void DestroyNetworkDataContainer(this INetworkDataContainer dataContainer)
		{
			dataContainer.RemoveFromDirty();
			dataContainer.RemoveFromLoading();
			dataContainer.networkDataStatus.Clear();
		}

		#endregion

		#region dirty network data

		/// <summary>
		/// Does nothing when saving is ignored, there is no login user, the user does not save
		/// network data, or a load is in progress (unless force). A negative delay saves at once,
		/// bypassing the queue; otherwise the status gets a due time and the container is queued.
		/// With no flags given, the status records one empty-string flag.
		/// </summary>
		public static void MakeDirty(this INetworkDataContainer dataContainer, float delay = 0f, bool force = false, params string[] flags)
		{
			if (dataContainer.ignoreNetworkSave)
				return;

			if (dataContainer.loginUser == null)
				return;

			if (!dataContainer.loginUser.saveNetworkData)
				return;

			if (!force && dataContainer.IsLoadingNetworkData())
				return;

			dataContainer.networkDataStatus.SetDirtyTime(dataContainer, delay);
			dataContainer.networkDataStatus.AddNetworkFlags(flags);

			if (delay < 0)
			{
				dataContainer.SaveNetworkData(true);
			}
			else
			{
				dataContainer.AddToDirty();
			}
		}

		public static bool IsDirty(this INetworkDataContainer dataContainer)
		{
			return mDirtyContainerDict.Contains(dataContainer);
		}

		/// <summary>
		/// Ignored while quitting or restarting. A container that is still loading is logged as an
		/// error but queued anyway; repeats are not added twice.
		/// </summary>
		public static void AddToDirty(this INetworkDataContainer dataContainer)
		{
			if (AppManager.isQuitting || AppManager.isRestarting)
				return;

			if (dataContainer.IsLoadingNetworkData())
			{
				LogMon.LogError("NetworkDataContainerExtention.AddToDirty() error : DataContainer (" + dataContainer.debugInfo + ") is LoadingNetworkData !!!");
			}

			if (!mDirtyContainerDict.Contains(dataContainer))
			{
				mDirtyContainerDict.Add(dataContainer);
				mDirtyContainerList.Add(dataContainer);
			}
		}

		public static void RemoveFromDirty(this INetworkDataContainer dataContainer)
		{
			if (mDirtyContainerDict.Remove(dataContainer))
			{
				mDirtyContainerList.Remove(dataContainer);
			}
		}

		public static void ClearDirtyNetworkData()
		{
			mDirtyContainerDict.Clear();
			mDirtyContainerList.Clear();
		}

		#endregion

		#region loading network data

		/// <summary>
		/// The first call records send count 1. Later calls add one, restart the delay from now and
		/// replace the callbacks.
		/// </summary>
		public static void AddToLoading(this INetworkDataContainer dataContainer, params Action<RequestPacket, ResponsePacket>[] onResponses)
		{
			if (AppManager.isQuitting || AppManager.isRestarting)
				return;

			if (!mLoadingContainerDict.ContainsKey(dataContainer))
			{
				mLoadingContainerDict.Add(dataContainer, new LoadingInfo(Time.realtimeSinceStartup, 1, onResponses));
				mLoadingContainerList.Add(dataContainer);
			}
			else
			{
				mLoadingContainerDict[dataContainer] = new LoadingInfo(Time.realtimeSinceStartup, mLoadingContainerDict[dataContainer].sendCount + 1, onResponses);
			}
		}

		public static void RemoveFromLoading(this INetworkDataContainer dataContainer)
		{
			if (mLoadingContainerDict.ContainsKey(dataContainer))
			{
				mLoadingContainerDict.Remove(dataContainer);
				mLoadingContainerList.Remove(dataContainer);
			}
		}

		public static void ClearLoadingNetworkData()
		{
			mLoadingContainerDict.Clear();
			mLoadingContainerList.Clear();
		}

		/// <summary>
		/// After a successful save the container leaves the dirty queue only if it was not marked
		/// dirty again meanwhile; otherwise it stays for another pass.
		/// </summary>
		public static void ResetSavingNetworkData(this INetworkDataContainer dataContainer, bool saved)
		{
			if (saved && !dataContainer.networkDataStatus.isDirty)
			{
				RemoveFromDirty(dataContainer);
			}

			dataContainer.networkDataStatus.ResetSavingNetworkData(dataContainer, saved);
		}

		public static bool IsLoadingNetworkData(this INetworkDataContainer dataContainer)
		{
			// Also counts as loading while linked network data is loading, which blocks MakeDirty
			// unless forced.
			return mLoadingContainerDict.ContainsKey(dataContainer) || dataContainer.isLoadingLinkedNetworkData;
		}

		#endregion

		#region report / flush / clear

		public static string ReportDirtyNetworkData()
		{
			string report = string.Empty;
			for (int i = 0; i < mDirtyContainerList.Count; ++i)
			{
				INetworkDataContainer dataContainer = mDirtyContainerList[i];
				if (i != 0) report += "\n";
				// Per entry: type, seconds from now to dirtyTime and to savedTime (negative means
				// past), and the saving count.
				report += string.Format("{0} : {1,4:#0.000}/ {2,4:#0.000} ({3})", dataContainer.GetType(), dataContainer.networkDataStatus.dirtyTime - Time.time, dataContainer.networkDataStatus.savedTime - Time.time, dataContainer.networkDataStatus.savingCount);
			}
			return report;
		}

		public static int CountDirtyNetworkData()
		{
			return mDirtyContainerDict.Count;
		}

		public static int CountLoadingNetworkData()
		{
			return mLoadingContainerDict.Count;
		}

		/// <summary>
		/// Setting dirtyTime to now makes every queued container due on the next save pass. Null
		/// entries are pruned, and i-- keeps the next item from being skipped.
		/// </summary>
		public static void FlushNetworkData()
		{
			for (int i = 0; i < mDirtyContainerList.Count; ++i)
			{
				INetworkDataContainer dataContainer = mDirtyContainerList[i];

				if (dataContainer == null)
				{
					mDirtyContainerDict.Remove(dataContainer);
					mDirtyContainerList.RemoveAt(i--);
					continue;
				}

				dataContainer.networkDataStatus.dirtyTime = Time.time;
			}
		}

		/// <summary>
		/// Flushes, then waits one frame so the save loop can send, then waits until NetworkManager
		/// has no waiting requests. A timeout of 0 or less waits without limit. With
		/// clearAfterFlush, pending requests and both queues are dropped and the coroutines stop.
		/// </summary>
		public static System.Collections.IEnumerator ProcessFlushNetworkData(float timeout, bool clearAfterFlush = false)
		{
			FlushNetworkData();

			yield return null;

			float elapsed = 0;
			while (ManagerBase<NetworkManager>.instance.waitingRequestCount > 0)
			{
				yield return null;

				elapsed += Time.unscaledDeltaTime;
				if (timeout > 0 && elapsed >= timeout)
				{
					break;
				}
			}

			if (clearAfterFlush)
			{
				if (ManagerBase<NetworkManager>.instance != null)
				{
					ManagerBase<NetworkManager>.instance.ClearRequests();
				}

				ClearDirtyNetworkData();
				ClearLoadingNetworkData();
				StopNetworkCoroutines();
			}
		}

		/// <summary>
		/// Tells each dirty container's status that its save did not complete: savingCount ends at
		/// 0, dirtyTime becomes now and the saving flags return to pending.
		/// </summary>
		public static void ResetAllSavingNetworkData()
		{
			for (int i = 0; i < mDirtyContainerList.Count; ++i)
			{
				INetworkDataContainer dataContainer = mDirtyContainerList[i];

				if (dataContainer == null)
				{
					mDirtyContainerDict.Remove(dataContainer);
					mDirtyContainerList.RemoveAt(i--);
					continue;
				}

				dataContainer.networkDataStatus.ResetSavingNetworkData(dataContainer, false);
			}
		}

		#endregion

		#region save / load

		/// <summary>
		/// Endless loop that calls SaveNetworkData(false) on every dirty container each frame; this
		/// loop never removes a container after a save. A thrown exception is logged and counts as
		/// not saved. It yields after every 10 successful saves, so 25 saves spread over 3 frames.
		/// </summary>
		public static System.Collections.IEnumerator ProcessSaveNetworkData()
		{
			if (AppManager.debugMode)
				LogMon.Log("INetworkDataContainerExtension.ProcessSaveNetworkData()");

			int count = 0;
			while (true)
			{
				for (int i = 0; i < mDirtyContainerList.Count; ++i)
				{
					INetworkDataContainer dataContainer = mDirtyContainerList[i];

					if (dataContainer == null)
					{
						mDirtyContainerDict.Remove(dataContainer);
						mDirtyContainerList.RemoveAt(i--);
						continue;
					}

					bool saved = false;
					try
					{
						saved = dataContainer.SaveNetworkData(false);
					}
					catch (Exception e)
					{
						LogMon.LogException(e);
					}

					if (saved)
					{
						count++;
						if (count >= SAVE_COUNT_PER_TICK)
						{
							yield return null;
							count = 0;
						}
					}
				}

				yield return null;
				count = 0;
			}
		}

		/// <summary>
		/// Endless loop. A container is skipped until 3 s have passed since its last send. At 10
		/// sends it logs an error and resets the count to 0 with a fresh time, so attempts start
		/// over after another delay. A false result or an exception from LoadNetworkData removes
		/// the container from the queue.
		/// </summary>
		public static System.Collections.IEnumerator ProcessLoadNetworkData()
		{
			if (AppManager.debugMode)
				LogMon.Log("INetworkDataContainerExtension.ProcessLoadNetworkData()");

			while (true)
			{
				for (int i = 0; i < mLoadingContainerList.Count; ++i)
				{
					INetworkDataContainer dataContainer = mLoadingContainerList[i];

					if (dataContainer == null)
					{
						mLoadingContainerDict.Remove(dataContainer);
						mLoadingContainerList.RemoveAt(i--);
						continue;
					}
					
					LoadingInfo info = mLoadingContainerDict[dataContainer];

					if (info.sendTime + LOAD_SEND_DELAY > Time.realtimeSinceStartup)
						continue;

					if (info.sendCount >= LOAD_RETRY_COUNT)
					{
						mLoadingContainerDict[dataContainer] = new LoadingInfo(Time.realtimeSinceStartup, 0, mLoadingContainerDict[dataContainer].onResponses);

						LogMon.LogError("NetworkDataContainerExtension.ProcessLoadNetworkData() error : failed to load network data (" + dataContainer.GetType().Name + ") !!!");
						continue;
					}

					bool saved = false;
					try
					{
						saved = dataContainer.LoadNetworkData(mLoadingContainerDict[dataContainer].onResponses);
					}
					catch (Exception e)
					{
						LogMon.LogException(e);
					}

					if (!saved)
					{
						mLoadingContainerDict.Remove(dataContainer);
						mLoadingContainerList.RemoveAt(i--);
						continue;
					}
				}

				yield return null;
			}
		}

		#endregion

		#region coroutine

		/// <summary>
		/// Stops any running pair first, so only one save loop and one load loop exist. Does
		/// nothing without a NetworkManager.
		/// </summary>
		public static void StartNetworkCoroutines()
		{
			if (ManagerBase<NorneFen.Network.NetworkManager>.instance == null)
				return;

			if (AppManager.debugMode)
				LogMon.Log("<color=#0000ff>NetworkDataContainerExtension.StartNetworkCoroutines()</color>");

			StopNetworkCoroutines();

			mSaveCoroutine = ManagerBase<NorneFen.Network.NetworkManager>.instance.StartCoroutine(NetworkDataContainerExtension.ProcessSaveNetworkData());
			mLoadCoroutine = ManagerBase<NorneFen.Network.NetworkManager>.instance.StartCoroutine(NetworkDataContainerExtension.ProcessLoadNetworkData());
		}

		/// <summary>
		/// Does nothing without a NetworkManager; otherwise both handles end up null.
		/// </summary>
		public static void StopNetworkCoroutines()
		{
			if (ManagerBase<NorneFen.Network.NetworkManager>.instance == null)
				return;

			if (AppManager.debugMode)
				LogMon.Log("<color=#0000ff>NetworkDataContainerExtension.StopNetworkCoroutines()</color>");

			if (mSaveCoroutine != null)
				ManagerBase<NorneFen.Network.NetworkManager>.instance.StopCoroutine(mSaveCoroutine);
			mSaveCoroutine = null;

			if (mLoadCoroutine != null)
				ManagerBase<NorneFen.Network.NetworkManager>.instance.StopCoroutine(mLoadCoroutine);
			mLoadCoroutine = null;
		}

		#endregion
	}
} // namespace
