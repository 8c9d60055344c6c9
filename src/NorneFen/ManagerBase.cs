/*
 * Per-type singleton base: each closed ManagerBase<T> has its own static prefab and instance
 * caches. In play mode, Awake registers the object as the instance, and OnPostAwake makes
 * DataManager use this instance in place of the prefab.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorneFen
{
	/// <summary>
	/// 매니져 베이스 코드
	/// </summary>
	public class ManagerBase<T> : Manager where T : DataContainer, IPrefab
	{
		private static T mPrefab;
		public static new T prefab { get { return GetPrefab(ref mPrefab); } }

		private static T mInstance = default(T);
		public static new T instance { get { return GetInstance(ref mInstance, ref mPrefab); } }

		#region UGUI Event Functions
		override protected void Awake()
		{
			if (Application.isPlaying)
			{
				// A second instance is logged as an error but still replaces the first.
				if (mInstance)
					LogMon.LogError("ManagerBase.Awake() error : Manager (" + name + "mInstance is not null !!!", mInstance);

				mInstance = this as T;
			}

			base.Awake();
		}
		#endregion

		#region SingleTon
		override public void OnPostAwake()
		{
			base.OnPostAwake();
			if (Application.isPlaying && DataManager.instance)
				DataManager.instance.ReplaceDataContainer(prefab, this);
		}
		#endregion
	}
}
