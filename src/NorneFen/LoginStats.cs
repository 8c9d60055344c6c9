/*
 * Counts logins in both UTC and local time and persists the counters under one storage key. After
 * awaking, it registers for LoginManager's login events and counts at once if the user is already
 * logged in. Each login reloads the stored counters, counts the current time in both, and saves
 * them both locally and over the network.
 */
using UnityEngine;
using NorneFen.Stats;
using NorneFen.Network;
using Newtonsoft.Json;

namespace NorneFen
{
	[ JsonObject(MemberSerialization.OptIn) ]
	public class LoginStats : ManagerBase<LoginStats>
	{
		public const string KEY	= "LoginStats";

		[ DataObservable][JsonProperty]
		public CountStats	statsUtc = new CountStats();
		[ JsonProperty][DataObservable]
		public CountStats	statsLocal = new CountStats();

		public override void OnPostAwake()
		{
			base.OnPostAwake();

			if (LoginManager.instance)
			{
				LoginManager.instance.AddLoginDelegate(OnLoggedIn);
				// OnLoggedIn does not use its argument, so null is passed for a login that had
				// already happened.
				if (LoginManager.instance.isLoggedIn)	OnLoggedIn(null);
			}
		}

		protected virtual void OnDestroy()
		{
			if (LoginManager.instance)
			{
				LoginManager.instance.RemoveLoginDelegate(OnLoggedIn);
			}
		}

		public virtual void OnLoggedIn(LoginUser loginUser)
		{
			// Loading first makes the new count add to the stored totals.
			Load();
			statsUtc.Count(Clock.UtcNow);
			statsLocal.Count(Clock.Now);
			Save();
		}

		public void Load()
		{
			DataStorageValue	storageValue = DataStorageManager.instance.LoadString(KEY);
			if (!storageValue.isValid)	return;

			JsonDotNetHelper.FromJson(this, (string)storageValue.dataValue);
		}

		public void Save()
		{
			string	dataText = JsonDotNetHelper.ToJson(this);
			DataStorageManager.instance.SaveData(KEY, dataText, DataAccessLevel.Private, DataStorageFlags.Local, DataStorageFlags.Network);
		}
	}
}
