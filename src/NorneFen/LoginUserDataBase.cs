/*
 * Base for typed per-user data objects that turn themselves into JSON under KEY and save through
 * DataStorageManager for their owning LoginUser. MakeDirty records a change count and a time
 * before which saving waits. SaveData writes only while the owner is logged in and, unless forced,
 * only when dirty and past that time. A loading counter makes MakeDirty do nothing while JSON is
 * being applied, so fields set during a load do not schedule a save.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorneFen
{
	public abstract class LoginUserDataBase : IDataContainer
	{
		public abstract string KEY { get; }

		int	mDirtyCount;
		float	mDirtyTime;

		protected int	mLoadingCount;

		protected LoginUser	mLoginUser;

		public bool IsDirty()	{ return mDirtyCount > 0; }
		public bool IsLoading()	{ return mLoadingCount > 0; }

		public virtual DataAccessLevel accessLevel { get { return DataAccessLevel.Private; } }
		public virtual bool debugLog { get { return false; } }
		public virtual LoginUser loginUser { get { return mLoginUser; } }

		public virtual void Setup(LoginUser user, string key, string postfix)
		{
			mLoginUser = user;
		}

		public virtual string MakeJson()
		{
			return JsonDotNetHelper.ToJson(this);
		}

		public virtual bool ParseJson(string json)
		{
			BeginLoading();
			try
			{
				JsonDotNetHelper.FromJson(this, json);
			}
			catch (System.Exception e)
			{
				LogMon.LogError(e.ToString());
				LogMon.LogError("LoginUserDataBase.ParseJson() error : class '" + GetType() + "' has exception with json '" + json + "' !!!");
				EndLoading();
				return false;
			}
			EndLoading();
			return true;
		}

		public virtual void MakeDirty()
		{
			MakeDirty(0.0f);
		}

		public virtual void MakeDirty(float delay)
		{
			if (IsLoading())	return;
			mDirtyCount++;

			// After more than ten marks, any delay is dropped: the eleventh call sets mDirtyTime
			// to Time.time, so the next SaveData goes ahead.
			if (mDirtyCount > 10)
			{
				mDirtyTime = Time.time;
				return;
			}
			float	time = Time.time + delay;
			// The save time only moves later; at time 10, a delay of 5 and then a delay of 1 leave
			// it at 15.
			if (time > mDirtyTime)	mDirtyTime = time;
		}

		public virtual bool HasData()
		{
			// Checks KEY without a user, unlike LoadData, which reads the owner's value.
			return DataStorageManager.instance.LoadString(KEY).isValid;
		}

		public void SaveData()
		{
			SaveData(false);
		}

		public virtual void SaveData(bool forceSave)
		{
			if (loginUser == null || loginUser.loginStatus != LoginStatus.LoggedIn)	return;

			if (!forceSave)
			{
				// Without force, nothing is written if no change is pending or the delay has not
				// passed.
				if (mDirtyCount == 0 || mDirtyTime > Time.time)	return;
			}

			DataStorageManager.instance.SaveData(loginUser, KEY, this, accessLevel, DataStorageFlags.Local, DataStorageFlags.Network);
			// Reset only after writing, so a skipped save keeps the change pending.
			mDirtyCount = 0;
			mDirtyTime = 0.0f;
		}

		public bool LoadData()
		{
			if (string.IsNullOrEmpty(KEY) || loginUser == null)	return false;

			BeginLoading();
			bool	result;
			try
			{
				// The inner overload raises the counter again, to 2, and each level undoes its own
				// step in finally.
				result = LoadData(KEY, DataStorageManager.instance.LoadString(loginUser, KEY));
			}
			finally
			{
				EndLoading();
			}

			return result;
		}

		protected void BeginLoading()	{ mLoadingCount++; }
		protected void EndLoading()		{ mLoadingCount--; }

		public virtual bool LoadData(string key, DataStorageValue storageValue)
		{
			// An invalid value still counts as success and leaves the fields as they are.
			if (!storageValue.isValid)	return true;

			BeginLoading();
			try
			{
				if (debugLog)
				{
					LogMon.Log("LoginUserDataBase.LoadData() : \n" + storageValue.dataString);
				}

				JsonDotNetHelper.FromJToken(this, storageValue.dataValue);
			}
			finally
			{
				EndLoading();
			}
			return true;
		}
	}
}
