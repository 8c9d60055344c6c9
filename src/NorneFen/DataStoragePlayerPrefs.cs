/*
 * Local storage in Unity PlayerPrefs. Keys are namespaced by app name and user id. The prefs are
 * flushed to disk every saveTime seconds and on quit.
 */
namespace NorneFen
{
	using UnityEngine;
	using UnityEngine.Events;

	public class DataStoragePlayerPrefs : DataStorage
	{
		[EditorButton("ClearPlayerPrefs")]
		public bool clearPlayerPrefs;

		public float saveTime = 60.0f;
		private float mLastSavedTime = 0;

		public override DataStorageFlags storageFlags
		{
			get { return DataStorageFlags.Local; }
		}
		
		public bool debug
		{
			get { return AppManager.debugMode; }
		}
		
		public void ClearPlayerPrefs()
		{
			// Deletes every PlayerPrefs key, not only the keys built by MakeKey.
			PlayerPrefs.DeleteAll();
		}
		
		//--------------------------------------------------------------
		// overrides
		
		protected virtual void Awake()
		{
		}
		
		protected virtual void OnApplicationQuit()
		{
			PlayerPrefs.Save();
		}
		
		protected virtual void LateUpdate()
		{
			// mLastSavedTime starts at 0, so the first flush happens once scaled Time.time reaches
			// saveTime, 60 seconds by default.
			if (this.mLastSavedTime + this.saveTime <= Time.time)
			{
				this.mLastSavedTime = Time.time;
				PlayerPrefs.Save();
			}
		}
		
		// make key for login
		public string MakeKey(LoginUser loginUser, string key)
		{
            string data = ManagerBase<AppManager>.instance.appName;
			string userId = loginUser.userId.ToString();
			// Example: app Game, user id 42 and key score give "Game/42/score"; an empty id gives
			// "Game/score".
			if (!string.IsNullOrEmpty(userId))
				data += "/" + userId;

			data += "/" + key;

			return data;
		}

		public override void SaveString(LoginUser loginUser, string key, string value, DataAccessLevel accessLevel)
		{
			key = MakeKey(loginUser, key);
			if (this.debug)
				LogMon.Log("<color=#007700>DataStoragePlayerPrefs.SaveString()</color> - " + key + " :\n" + value, null);
			
            PlayerPrefs.SetString(key, value);
		}

        public override string LoadString(LoginUser loginUser, string key)
		{
			key = MakeKey(loginUser, key);
			// PlayerPrefs returns an empty string for a missing key.
			string value = PlayerPrefs.GetString(key);
			
			if (this.debug)
				LogMon.Log("<color=#007700>DataStoragePlayerPrefs.LoadString()</color> - " + key + " :\n" + value, null);

			return value;
		}
	}
}
