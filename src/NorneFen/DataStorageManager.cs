/*
 * Singleton that moves stored values between the storage backends listed in dataStorages. SaveData
 * writes to each storage whose flags match. LoadString reads from every storage, picks a winner
 * through the key's entry policy and, when syncStorages is on, writes the winner back to storages
 * holding something else. RequestPacketData asks network storages asynchronously; OnResponse
 * merges answers into the pending request, and Update drops requests older than networkTimeout.
 * Per-key entries live in dataEntryList, mirrored into a dictionary by CheckDictionary.
 */
namespace NorneFen
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.Events;

	/// <summary>
	/// One pending network read: the key's entry, its start time, how many network storages were
	/// asked, and the best value received so far.
	/// </summary>
	public class DataStorageRequest
	{
		public DataStorageEntry		entry;
		
		public float				requestTime;
		/// <summary>
		/// Decremented on each handled response; the request is removed when it reaches zero.
		/// </summary>
		public int					storageCount;
		public DataStorageValue		storageValue;

		public Action<string, DataStorageValue> responseCallback;
		public Action<string> timeoutCallback;
	}

	public class DataStorageManager : ManagerBase<DataStorageManager>
	{
		[EditorButton("SetupStorages")]
		public bool setupStorages = false;

		[HideInInspector]
		public float networkTimeout = 10f;
		public bool syncStorages = true;

		[ComponentSelector(typeof(DataStorage))]
		public List<DataStorage> dataStorages = new List<DataStorage>();
		public List<DataStorageEntry> dataEntryList = new List<DataStorageEntry>();
		
		/// <summary>
		/// storageTime counts whole seconds since this UTC base and serves as the timestamp that
		/// LastSaved compares.
		/// </summary>
		public static readonly DateTime baseTime = new DateTime(2013, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long storageTime
		{
			get { return (long)(Clock.UtcNow - baseTime).TotalSeconds; }
		}

		protected Dictionary<string, DataStorageEntry> mDataEntryDict = new Dictionary<string, DataStorageEntry>();
		
		/// <summary>
		/// Pending network reads, removed on their last response or on timeout.
		/// </summary>
		protected List<DataStorageRequest> mRequests = new List<DataStorageRequest>();

		public struct LoadedValue
		{
			public DataStorage storage;
			public DataStorageValue value;

			public LoadedValue(DataStorage storage, DataStorageValue value)
			{
				this.storage = storage;
				this.value = value;
			}
		}
		
		private List<LoadedValue> mLoadedValues = new List<LoadedValue>();

		//--------------------------------------------------------------
		// editors
		
		public void SetupStorages()
		{
			this.dataStorages.Clear();

			// The true argument includes inactive children, but only enabled components are kept.
			DataStorage[] dataStorageArray = this.GetComponentsInChildren<DataStorage>(true);
			for (int i = 0; i < dataStorageArray.Length; i++)
			{
				DataStorage dataStorage = dataStorageArray[i];
				if (dataStorage.enabled)
					this.dataStorages.Add(dataStorage);
			}
		}
		
		//--------------------------------------------------------------
		// overrides

		private void Update()
		{
			// Uses the same unscaled clock as requestTime, so timeouts ignore the time scale.
			float curtime = Time.realtimeSinceStartup;
			// check timeout
			for (int i = 0; i < this.mRequests.Count; i++)
			{
				DataStorageRequest request = this.mRequests[i];
				if (request.requestTime + this.networkTimeout <= curtime)
				{
					if (request.timeoutCallback != null)
						request.timeoutCallback(request.entry.key);
					
					// Stepping i back keeps the next request from being skipped after removal; the
					// request goes even if some responses already arrived.
					this.mRequests.RemoveAt(i--);
				}
			}
		}
		
		/// <summary>
		/// The dictionary is rebuilt only when its count differs from the list's, so an edit that
		/// keeps the count keeps the old mapping.
		/// </summary>
		protected void CheckDictionary()
		{
			// check data key / index dictionary
			if (this.mDataEntryDict.Count == this.dataEntryList.Count)
				return;

			this.mDataEntryDict.Clear();

			for (int i = 0; i < this.dataEntryList.Count; i++)
			{
				DataStorageEntry dataEntry = this.dataEntryList[i];
				dataEntry.Setup();

				// Two list entries with the same key make Add throw and stop the rebuild.
				this.mDataEntryDict.Add(dataEntry.key, dataEntry);
			}
		}

		public DataStorageEntry GetKey(string key, bool add)
		{
			this.CheckDictionary();

			DataStorageEntry dataEntry;
			if (this.mDataEntryDict.TryGetValue(key, out dataEntry))
				return dataEntry;
			
			// With add false, an unknown key returns null and nothing is created.
			if (!add)
				return null;
			
			// add key
			dataEntry = new DataStorageEntry();
			dataEntry.key = key;
			this.dataEntryList.Add(dataEntry);
			this.mDataEntryDict.Add(key, dataEntry);
			
			return dataEntry;
		}

		public void SaveData(string key, object value)
		{
			// The defaults are private access, written to both local and network storages.
			this.SaveData(key, value, DataAccessLevel.Private, DataStorageFlags.Local, DataStorageFlags.Network);
		}

		/// <summary>
		/// Saves the string.
		/// </summary>
		public void SaveData(string key, object value, DataAccessLevel accessLevel, params DataStorageFlags[] flags)
		{
            this.SaveData(ManagerBase<LoginManager>.instance.selfUser, key, value, accessLevel, flags);
		}
		
        public void SaveData(LoginUser loginUser, string key, object value, DataAccessLevel accessLevel, params DataStorageFlags[] flags)
		{
			// create storage value
			DataStorageValue storageValue = new DataStorageValue();
			storageValue.time = storageTime;
			storageValue.accessLevel = accessLevel;
			storageValue.MakeData(value);

			string storageString = storageValue.ToString();
			
			for (int i = 0; i < this.dataStorages.Count; i++)
			{
				DataStorage dataStorage = this.dataStorages[i];
				if (!dataStorage)
					continue;

				try
				{
					for (int j = 0; j < flags.Length; j++)
					{
						DataStorageFlags flag = flags[j];
						// The break means each storage is written at most once, even when several
						// requested flags match it.
						if ((flag & dataStorage.storageFlags) != 0)
						{
							dataStorage.SaveString(loginUser, key, storageString, accessLevel);
							break;
						}
					}
				}
				catch (Exception exception)
				{
					// A failure in one storage is logged, and the remaining storages are still
					// written.
					LogMon.LogError(exception.ToString(), null);
				}
			}
		}
		
		public DataStorageValue LoadString(string key)
		{
			return this.LoadString(ManagerBase<LoginManager>.instance.selfUser, key);
		}

		public DataStorageValue LoadString(LoginUser loginUser, string key)
		{
			// Loading a key that is not yet known creates its entry.
			DataStorageEntry dataEntry = this.GetKey(key, true);
			DataStorageValue loadedValue = new DataStorageValue();
			
			// load all string data from storages
			this.mLoadedValues.Clear();
			for (int i = 0; i < this.dataStorages.Count; i++)
			{
				DataStorage dataStorage = this.dataStorages[i];
				try
				{
					if (dataStorage)
					{
						DataStorageValue storageValue = new DataStorageValue();
						string storageString = dataStorage.LoadString(loginUser, key);
						// Unparsable strings are skipped, so those storages are neither compared
						// nor resynced.
						if (!DataStorageValue.TryParseValue(storageString, ref storageValue))
						{
							LogMon.LogError("DataStorageManager.LoadString() error : can't parse key '" + key + "' / value '" + storageString + "' !!!", null);
							continue;
						}

						// Each parsed value is folded into the running result through the entry's
						// policy, in list order; for example, under LastSaved a local time of 100
						// and a network time of 150 yield the network value.
						this.mLoadedValues.Add(new LoadedValue(dataStorage, storageValue));
						
						// apply policy
						loadedValue = dataEntry.ApplyPolicy(loadedValue, storageValue);
					}
				}
				catch (Exception exception)
				{
					LogMon.LogError(exception.ToString(), null);
				}
			}
			
			// 유효하지 않음?
			if (!loadedValue.isValid)
				return loadedValue;
			
			// no sync required
			if (!this.syncStorages)
				return loadedValue;

			// 최종 데이터로 동기화
			for (int i = 0; i < this.mLoadedValues.Count; i++)
			{
				DataStorage dataStorage = this.mLoadedValues[i].storage;
				DataStorageValue value = this.mLoadedValues[i].value;
				try
				{
					// Storages whose data differs from the winner are overwritten with it, each
					// keeping the access level of its own stored value.
					if (!value.isValid || value.dataString != loadedValue.dataString)
						dataStorage.SaveString(loginUser, key, loadedValue.ToString(), value.accessLevel);
				}
				catch (Exception exception)
				{
					LogMon.LogError(exception.ToString(), null);
				}
			}
			
			return loadedValue;
		}

		public void RequestPacketData(string key, Action<string, DataStorageValue> responseCallback, Action<string> timeoutCallback)
		{
			this.RequestPacketData(ManagerBase<LoginManager>.instance.selfUser, key, responseCallback, timeoutCallback);
		}

		public void RequestPacketData(LoginUser loginUser, string key, Action<string, DataStorageValue> responseCallback, Action<string> timeoutCallback)
		{
			DataStorageRequest dataStorageRequest = new DataStorageRequest();
			// Asking for an unknown key creates its entry, so responses can match it by key.
			dataStorageRequest.entry = this.GetKey(key, true);
			dataStorageRequest.requestTime = Time.realtimeSinceStartup;
			dataStorageRequest.responseCallback = responseCallback;
			dataStorageRequest.timeoutCallback = timeoutCallback;

			this.mRequests.Add(dataStorageRequest);
			
			// Only DataStorageNetwork instances are asked; with none, storageCount stays zero and
			// the request leaves only by timeout.
			for (int i = 0; i < this.dataStorages.Count; i++)
			{
				DataStorageNetwork dataStorageNetwork = this.dataStorages[i] as DataStorageNetwork;
				if (!dataStorageNetwork)
					continue;
				
				dataStorageRequest.storageCount++;
				
				// request string
				dataStorageNetwork.RequestString(loginUser, key);
			}
		}
		
		public void OnResponse(DataStorageNetwork storage, string key, string value)
		{
			for (int i = 0; i < this.mRequests.Count; i++)
			{
				DataStorageRequest request = this.mRequests[i];
				// Only the first pending request for a key takes a given response.
				if (request.entry.key == key)
				{
					DataStorageValue loadedValue = new DataStorageValue();
					// A parse failure leaves the request pending with its count unchanged.
					if (!DataStorageValue.TryParseValue(value, ref loadedValue))
					{
						LogMon.LogError("DataStorageManager.OnResponse() error : can't parse key '" + key + "' / value '" + value + "' !!!", null);
						break;
					}

					// 이미 동일할 경우 처리하지 않는다
					if (request.storageValue.dataString == loadedValue.dataString)
					{
						// Data matching the best value so far still counts as a response but
						// raises no callback.
						if (--request.storageCount == 0)
							this.mRequests.RemoveAt(i);
						break;
					}

					object oldValue = request.storageValue.dataValue;

					// 두 정보 비교하여 갱신
					request.storageValue = request.entry.ApplyPolicy(request.storageValue, loadedValue);
					
					// Object != compares references, so the callback runs when the policy picked
					// the response over the previous best.
					if (request.storageValue.dataValue != oldValue)
					{
						request.entry.ApplyValue(loadedValue);
						if (request.responseCallback != null)
							request.responseCallback(key, loadedValue);
					}
					
					// remove
					if (--request.storageCount == 0)
						this.mRequests.RemoveAt(i);
					break;
				}
			}
		}
	}
}
