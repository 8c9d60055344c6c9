/*
 * Decides the current platform name at startup and holds per-platform key/value data, resolving
 * lookups through a chain of parent platforms. Awake tries PlatformAsset.instance, then
 * targetPlatformAsset, then forcePlatform, then the first platformList entry whose runtimePlatform
 * equals Application.platform, stopping at the first non-empty name. OnPostAwake copies the
 * serialized platformDataList into the nested dictionary mPlatformDatas. In play mode
 * GetPlatformData reads that dictionary; outside play mode it scans platformDataList directly. The
 * static list getters feed the Platform and PlatformData attributes and return null when no
 * instance exists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen
{
	public class PlatformManager : ManagerBase<PlatformManager>
	{
		[System.Serializable]
		public class Platform
		{
			public string platform;
			public RuntimePlatform runtimePlatform;

			[Platform]
			public string parentPlatform;
		}

		[System.Serializable]
		public class PlatformData
		{
			[Platform]
			public string platform;

			[PlatformData]
			public string dataName;

			public string dataValue;

			public PlatformData(string platform, string dataName, string dataValue)
			{
				this.platform = platform;
				this.dataName = dataName;
				this.dataValue = dataValue;
			}
		}

		public PlatformAsset targetPlatformAsset;

		[Platform]
		public string platformName;

		[Platform]
		public string forcePlatform;

		public List<Platform> platformList = new List<Platform>();

		public List<string> dataNameList = new List<string>();

		public List<PlatformData> platformDataList = new List<PlatformData>();

		/// <summary>
		/// Maps platform name to (data name to value). Only SetPlatformData fills it, and its keys
		/// use default case-sensitive matching, unlike the case-insensitive list scan and
		/// GetPlatform.
		/// </summary>
		Dictionary<string, Dictionary<string, string>> mPlatformDatas = new Dictionary<string, Dictionary<string, string>>();

		List<string> mPlatformNames = new List<string>();

		public override bool hasAdminContent { get { return true; } }

		public static List<string> GetPlatformList()
		{
			if (!instance)
			{
				return null;
			}

			// The same list object is cleared and refilled on every call, so a list returned
			// earlier changes under its holder.
			instance.mPlatformNames.Clear();

			for (int i = 0; i < instance.platformList.Count; ++i)
			{
				instance.mPlatformNames.Add(instance.platformList[i].platform);
			}

			return instance.mPlatformNames;
		}

		public static List<string> GetDataNameList()
		{
			return instance ? instance.dataNameList : null;
		}

		protected override void Awake()
		{
			base.Awake();
			
			if (PlatformAsset.instance)
			{
				platformName = PlatformAsset.instance.GetTopPlatform();
			}

			if (string.IsNullOrEmpty(platformName) && targetPlatformAsset)
			{
				platformName = targetPlatformAsset.GetTopPlatform();
			}

			// forcePlatform applies only when neither asset produced a name.
			if (string.IsNullOrEmpty(platformName) && !string.IsNullOrEmpty(forcePlatform))
			{
				platformName = forcePlatform;
			}

			if (string.IsNullOrEmpty(platformName))
			{
				for (int i = 0; i < platformList.Count; ++i)
				{
					if (Application.platform == platformList[i].runtimePlatform)
					{
						platformName = platformList[i].platform;
						break;
					}
				}
			}
		}

		public override void OnPostAwake()
		{
			base.OnPostAwake();

			for (int i = 0; i < platformDataList.Count; ++i)
			{
				// Passing false keeps this loop from appending to the list it walks; otherwise
				// Count would grow by one each pass and the loop would never end.
				SetPlatformData(platformDataList[i].platform, platformDataList[i].dataName, platformDataList[i].dataValue, false);
			}
		}

		public Platform GetPlatform(string platform)
		{
			for (int i = 0; i < platformList.Count; ++i)
			{
				if (platformList[i].platform.Equals(platform, System.StringComparison.OrdinalIgnoreCase))
				{
					return platformList[i];
				}
			}

			return null;
		}

		public void SetPlatformData(string platform, string dataName, string dataValue, bool addToList = true)
		{
			// Null or empty arguments are dropped silently, so an empty value can never be stored.
			if (string.IsNullOrEmpty(platform) || string.IsNullOrEmpty(dataName) || string.IsNullOrEmpty(dataValue))
			{
				return;
			}

			Dictionary<string, string> platformData;
			if (!mPlatformDatas.TryGetValue(platform, out platformData))
			{
				platformData = new Dictionary<string, string>();
				mPlatformDatas.Add(platform, platformData);
			}

			// A repeated platform/dataName pair overwrites the earlier value, so at play time the
			// last matching entry in platformDataList wins.
			if (platformData.ContainsKey(dataName))
			{
				platformData[dataName] = dataValue;
			}
			else
			{
				platformData.Add(dataName, dataValue);
			}

			if (addToList)
			{
				// Runtime calls also append to the serialized list, which makes the new entry
				// appear in OnDrawAdmin.
				platformDataList.Add(new PlatformData(platform, dataName, dataValue));
			}
		}

		public string GetPlatformData(string dataName, bool useHierarchy = true)
		{
			return GetPlatformData(platformName, dataName, useHierarchy);
		}

		public string GetPlatformData(string platformName, string dataName, bool useHierarchy = true)
		{
			// Fetched up front so its parentPlatform is available if this platform has no value.
			var platform = GetPlatform(platformName);

			string data = string.Empty;
			// Outside play mode OnPostAwake has not filled mPlatformDatas, so the serialized list
			// is scanned instead, and the first case-insensitive match wins.
			if (!Application.isPlaying)
			{
				for (int i = 0; i < platformDataList.Count; ++i)
				{
					if (platformDataList[i].platform.Equals(platformName, System.StringComparison.OrdinalIgnoreCase)
						&& platformDataList[i].dataName.Equals(dataName, System.StringComparison.OrdinalIgnoreCase))
					{
						data = platformDataList[i].dataValue;
						break;
					}
				}
			}
			else
			{
				Dictionary<string, string> platformData;
				if (mPlatformDatas.TryGetValue(platformName, out platformData))
				{
					platformData.TryGetValue(dataName, out data);
				}
			}
			

			if (!string.IsNullOrEmpty(data))
			{
				return data;
			}

			// Example: if "ios" has parent "mobile" and no "url" value, the result is mobile's
			// "url"; the walk continues upward until a value is found or a platform has no parent,
			// then returns empty.
			if (useHierarchy && (platform != null && !string.IsNullOrEmpty(platform.parentPlatform)))
			{
				return GetPlatformData(platform.parentPlatform, dataName, true);
			}
			else
			{
				return string.Empty;
			}
		}

		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			UnityGUI.Label("Current Platform : " + platformName);
			UnityGUI.Label("--------");

			foreach (var platformData in platformDataList)
			{
				// Each row shows the value resolved for the current platform, not that entry's own
				// value, so one data name listed under several platforms shows the same value
				// several times.
				UnityGUI.Label(platformData.dataName, GetPlatformData(platformData.dataName));
			}
		}
	}
}
