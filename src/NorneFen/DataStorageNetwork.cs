/*
 * Network storage backed by the LoginUser object. Saving stores the parsed value on the user and,
 * for users marked to save network data, sends it to the server. Loading reads the user's cached
 * storage data. RequestString asks the user object to fetch a key, and responses go to
 * DataStorageManager.OnResponse. A login delegate is added on Start and OnEnable and removed on
 * OnDisable.
 */
namespace NorneFen
{
	using System;

	using UnityEngine;

	public class DataStorageNetwork : DataStorage
	{
		public override DataStorageFlags storageFlags
		{
			get { return DataStorageFlags.Network; }
		}

		/// <summary>
		/// The LoginManager may be missing; the check and the try block keep Start from failing.
		/// </summary>
		protected virtual void Start()
		{
			try
			{
				if (ManagerBase<LoginManager>.instance)
					ManagerBase<LoginManager>.instance.AddLoginDelegate(this.OnLoggedIn);
			}
			catch (Exception exception)
			{
				LogMon.LogException(exception, null);
			}
		}

		protected virtual void OnEnable()
		{
			try
			{
				if (ManagerBase<LoginManager>.instance)
					ManagerBase<LoginManager>.instance.AddLoginDelegate(this.OnLoggedIn);
			}
			catch (Exception exception)
			{
				LogMon.LogException(exception, null);
			}
		}

		protected virtual void OnDisable()
		{
			if (ManagerBase<LoginManager>.instance)
				ManagerBase<LoginManager>.instance.RemoveLoginDelegate(this.OnLoggedIn);
		}
		
		private void OnLoggedIn(LoginUser loginUser)
		{
		}

		/// <summary>
		/// Users whose saveNetworkData is false are not sent anything.
		/// </summary>
		public virtual void SendString(LoginUser loginUser, string key, string value, DataAccessLevel accessLevel)
		{
			// send only for self user
            if (!loginUser.saveNetworkData)
                return;

			Network.UpdateUserDataRequest.Send_Data(loginUser.userId, key, value, accessLevel, null);
		}
		
		public virtual void RequestString(LoginUser loginUser, string key)
		{
            // Fetches asynchronously with no callback; results arrive through OnResponse.
            loginUser.RequestUserData(key, null);
		}
		
		public override void SaveString(LoginUser loginUser, string key, string value, DataAccessLevel accessLevel)
		{
			// save login user's storage data
			if (loginUser != null)
			{
				// The user's local copy is updated only when the string parses, but the send
				// happens either way.
				DataStorageValue storageValue = new DataStorageValue();
				if (DataStorageValue.TryParseValue(value, ref storageValue))
					loginUser.SetStorageData(key, storageValue);

				this.SendString(loginUser, key, value, accessLevel);
			}
		}

        /// <summary>
        /// Reads only the user's cached data and makes no network request.
        /// </summary>
        public override string LoadString(LoginUser loginUser, string key)
		{
			// force load login user's storage data
            return loginUser.GetStorageData(key).ToString();
		}
		
        protected void OnResponse(LoginUser loginUser, string key, string value)
		{
			// Forwards to the manager, which matches the pending request by key.
			ManagerBase<DataStorageManager>.instance.OnResponse(this, key, value);
		}
	}
}
