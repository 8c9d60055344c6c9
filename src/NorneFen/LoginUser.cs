/*
 * Holds the state of one user logged in on this device: ids, login status, linked SNS accounts,
 * friends, custom SNS values, raw storage values and typed user-data objects. Setting loginStatus
 * notifies data observers and a static event that receives the previous status, and marks the user
 * authenticated on reaching LoggedIn. GetUserData creates typed data lazily through LoginManager,
 * loads it from DataStorageManager and caches it per key, and SaveUserData writes back only
 * entries marked dirty. Whether network data is loaded or saved depends on the logged-in status,
 * the force flags and readOnly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NorneFen.Network;
using NorneFen.SNS;
using NorneFen.UI;
using NetworkPacketDict	= System.Collections.Generic.Dictionary<string, object>;

using DictionarySS	= System.Collections.Generic.Dictionary<string, string>;
using DictionarySD	= System.Collections.Generic.Dictionary<string, NorneFen.DataStorageValue>;

namespace NorneFen
{
	/**
		@brief 로그인 중인 로컬 디바이스가 가진 User 정보
	*/

	[ System.Serializable][JsonObject(MemberSerialization.OptIn) ]
	public class LoginUser : IDataContainer
	{
		public static EventDelegates2< LoginUser, string >	onLoadUserData = new EventDelegates2< LoginUser, string >();
		public static EventDelegates2< LoginUser, LoginStatus >	onChangeLoginStatus = new EventDelegates2< LoginUser, LoginStatus >();

		LoginStatus mLoginStatus;
		[JsonProperty][DataObservable]
		public Guid userId = Guid.Empty;
		[JsonProperty][DataObservable]
		public string userName	= string.Empty;
		/// <summary>
		/// Each instance gets its own random auth id, separate from userId.
		/// </summary>
		public Guid	authId = Guid.NewGuid();
		public Dictionary<string, object>	authValues = new Dictionary<string, object>();
		[ DataObservable ]
		public bool	allowCreate = true;
		public UnAuthenticateReason	logoutReason = UnAuthenticateReason.None;
		public string	lastDeviceId = string.Empty;
		[ DataObservable ]
		public System.DateTime loginTime = System.DateTime.MinValue;
		[ DataObservable ]
		public bool	createdUser;
		[ DataObservable ]
		public bool readOnly;	// 수정할 수 없는 Read-only 상태인경우
		public int loggedInCount;
		/// <summary>
		/// Once set it stays true through later status changes such as logging out.
		/// </summary>
		public bool hasAuthenticated { get; private set; }
		public bool dontSaveLoginInfo { get; set; }

		#region properties

		[ DataObservable ]
		public LoginStatus loginStatus
		{
			set
			{
				// Assigning the same status returns early, so neither observers nor the event
				// fire.
				if (mLoginStatus == value)	return;
				LoginStatus prevStatus = mLoginStatus;

				mLoginStatus = value;
				// Observers are updated before the event, and handlers read the new value through
				// loginStatus while receiving the old one as an argument.
				this.UpdateData("loginStatus", loginStatus);
				onChangeLoginStatus.Invoke(this, prevStatus);

				// This is set after the event runs, so handlers for the first change to LoggedIn
				// still see hasAuthenticated as false.
				if (value == LoginStatus.LoggedIn)	hasAuthenticated = true;
			}
			get { return mLoginStatus; }
		}

		public virtual bool forceLoadNetworkData { get; set; }
		public virtual bool loadNetworkData { get { return forceLoadNetworkData || loginStatus == LoginStatus.LoggedIn; } }
		public virtual bool forceSaveNetworkData { get; set; }
		/// <summary>
		/// readOnly wins over forceSaveNetworkData: a read-only user never saves network data.
		/// </summary>
		public virtual bool saveNetworkData { get { return !readOnly && (forceSaveNetworkData || loginStatus == LoginStatus.LoggedIn); } }

		[ NonSerialized ]
		List<LoginUser>	mFriendList = new List<LoginUser>();

		List<SNSUser>				mSnsUsers = new List<SNSUser>();
		Dictionary<string, string>	mSnsUserDict = new Dictionary<string, string>();
		protected Dictionary<string, string>		mSnsCustomDataDict = new Dictionary<string, string>();

		protected Dictionary<string, DataStorageValue>	mStorageDataDict = new Dictionary<string, DataStorageValue>();
		protected Dictionary<string, LoginUserDataBase>	mUserDataDict = new Dictionary<string, LoginUserDataBase>();

		bool	mIsLoading;
		public bool	isLoading	{ get { return mIsLoading; } }

		bool	mIsLoaded;
		public bool	isLoaded	{ get { return mIsLoaded; } }

		public List<LoginUser> friendList	{ get { return mFriendList; } }
		public virtual string debugInfo	{
			get {return "LoginUser(" + (string.IsNullOrEmpty(userName) ? "null" : userName) + " / " + userId + ", AuthId(" + authId + "), Status(" + loginStatus + "))";}
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the internal list.
		/// </summary>
		public List<SNSUser> snsUsers { get { return new List<SNSUser>(mSnsUsers); } }
		public Dictionary<string, string> snsUserDict
		{
			get
			{
				// Rebuilt on every read from the logged-in SNS users only, and the same dictionary
				// object is returned each time; Dictionary.Add throws if two logged-in users share
				// an SNS type.
				mSnsUserDict.Clear();
				for (int i = 0; i < mSnsUsers.Count; ++i)
				{
					SNSUser	snsUser = mSnsUsers[i];
					if (snsUser == null || !snsUser.isLoggedIn)	continue;

					mSnsUserDict.Add(snsUser.snsPlatform.snsType, snsUser.id);
				}
				return mSnsUserDict;
			}
		}

		#endregion

		#region SNS User related operations
		public void AddSnsUser(SNSUser snsUser)
		{
			for (int i = 0; i < mSnsUsers.Count; ++i)
			{
				// A duplicate has both the same id and the same platform; it is ignored, and its
				// loginUser is left unchanged.
				if (mSnsUsers[i].id == snsUser.id && mSnsUsers[i].snsPlatform == snsUser.snsPlatform)	return;
			}

			mSnsUsers.Add(snsUser);
			snsUser.loginUser = this;
		}

		public void RemoveSnsUser(SNSUser snsUser)
		{
			if (!mSnsUsers.Remove(snsUser))	return;

			// The back-reference is cleared only if it still points to this user.
			if (snsUser.loginUser == this)	snsUser.loginUser = null;
		}

		public void ClearSnsUser()
		{
			while (mSnsUsers.Count > 0)	RemoveSnsUser(mSnsUsers[0]);
		}
		#endregion

		#region Friend related operations
		public void AddFriend(LoginUser loginUser)
		{
			// Adding a friend who is already in the list does nothing.
			if (mFriendList.Contains(loginUser))	return;

			mFriendList.Add(loginUser);
		}

		public void RemoveFriend(LoginUser loginUser)
		{
			mFriendList.Remove(loginUser);
		}

		public void ClearFriends()
		{
			mFriendList.Clear();
		}
		#endregion

		#region SNSUser sub
		[ DataObservable ]
		public Dictionary<string, string>	snsCustomDataDict { get { return mSnsCustomDataDict; } }

		public void SetSnsCustomData(string key, string value)
		{
			// Inserts a new key or overwrites the value of an existing one.
			if (mSnsCustomDataDict.ContainsKey(key))	mSnsCustomDataDict[key] = value;
			else										mSnsCustomDataDict.Add(key, value);
		}

		public string GetSnsCustomData(string key)
		{
			string	value;
			// A missing key returns null rather than throwing.
			if (!mSnsCustomDataDict.TryGetValue(key, out value))	return null;
			return value;
		}

		public virtual DataStorageValue this[string key]	{ get { return GetStorageData(key); } }

		public DataStorageValue GetStorageData(string key)
		{
			DataStorageValue	storageValue = new DataStorageValue();
			// A missing key yields a fresh default DataStorageValue rather than null.
			if (!mStorageDataDict.TryGetValue(key, out storageValue))	return new DataStorageValue();
			return storageValue;
		}

		public void SetStorageData(string key, DataStorageValue storageValue)
		{
			if (mStorageDataDict.ContainsKey(key))	mStorageDataDict[key] = storageValue;
			else									mStorageDataDict.Add(key, storageValue);
		}

		public LoginUserDataBase GetUserData(string key, bool add)
		{
			LoginUserDataBase	userData;
			// A cached object is returned without reading storage again.
			if (mUserDataDict.TryGetValue(key, out userData))	return userData;

			DataStorageValue	storageValue = DataStorageManager.instance.LoadString(this, key);
			// With add false and no valid stored value, nothing is created; with add true, an
			// object is created even if storage has nothing.
			if (!storageValue.isValid && !add)	return null;

			string	postfix;
			userData = LoginManager.instance.NewUserData(key, out postfix);
			if (userData == null)
			{
				LogMon.LogError("SNSUser.GetUserData() error : LoginManager.NewUserData() failed (" + key + ") !!!");
				return null;
			}
			// Setup runs before LoadData, so the object knows its owner while loading.
			userData.Setup(this, key, postfix);

			// A failed load leaves the key uncached, so the next call tries to create the object
			// again.
			if (!userData.LoadData(key, storageValue))
			{
				LogMon.LogError("SNSUser.GetUserData() error : LoadData() failed, key/value (" + key + ", " + storageValue.rawData + ") !!!");
				return null;
			}
			mUserDataDict.Add(key, userData);
			return userData;
		}

		public void RemoveUserData(string key)
		{
			// Dropping both caches makes the next GetUserData rebuild the object from storage.
			mStorageDataDict.Remove(key);
			mUserDataDict.Remove(key);
		}

		public void SaveUserData()
		{
			foreach (KeyValuePair<string, LoginUserDataBase> keyValue in mUserDataDict)
			{
				// Only dirty entries are passed on; SaveData itself still checks the login status
				// and the dirty delay.
				if (!keyValue.Value.IsDirty())	continue;
				keyValue.Value.SaveData();
			}
		}
		#endregion

		public virtual void RequestUserData(string keys, System.Action<RequestPacket, ResponsePacket> onResponse)
		{
			NorneFen.Network.UserDataRequest.Send(userId, keys, onResponse);
		}

		public virtual void OnLoadUserData(string error)
		{
			// Any non-empty error leaves the user marked as not loaded; the event fires either
			// way.
			mIsLoaded = string.IsNullOrEmpty(error);
			onLoadUserData.Invoke(this, error);
		}
	}
}
