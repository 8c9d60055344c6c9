/*
 * Manager base for logic state machines, joining LogicStatusBase's status logic with Manager's
 * prefab and singleton resolution. In play mode, Awake makes the running object stand in for its
 * prefab before base initialization. DataManager swaps the prefab for this object, and the prefab
 * is told its replacement. Status-change listeners already registered on the prefab are copied
 * over, so they also hear this instance. The instance itself is resolved through
 * Manager.GetInstance.
 */
using System.Collections;
using UnityEngine;
using NorneFen.Logic;

namespace NorneFen
{
	public class ManagerLogic<T, S> : LogicStatusBase<S>, IPrefab, IManagerBase
		where T : DataContainer, IPrefab
		where S : struct, System.IComparable, System.IConvertible, System.IFormattable
	{
		private bool mIsPrefab = true;

		virtual public bool hasAdminContent { get { return false; } }

		public bool isPrefab { get { return mIsPrefab; } }

		#region static prefab
		private static T mPrefab;
		public static new T prefab { get { return Manager.GetPrefab(ref mPrefab); } }
		#endregion

		#region static instance
		private static T mInstance = default(T);
		public static new T instance { get { return Manager.GetInstance(ref mInstance, ref mPrefab); } }
		#endregion

		#region SingleTon
		override protected void Awake()
		{
			if (Application.isPlaying)
			{
				if (mInstance)
					LogMon.LogError("ManagerBase.Awake() error : Manager (" + name + "mInstance is not null !!!", mInstance);

				// Cleared before the prefab lookup below, so Manager.GetPrefab does not take this
				// running object for the prefab.
				mIsPrefab = false;

				// replace static ref
				DataManager.instance.ReplaceDataContainer(prefab, this);

				(prefab as LogicStatusBase<S>).SetReplacement(this);

				// copy event
				onChangeStatus.CopyFrom((prefab as LogicStatusBase<S>).onChangeStatus);
				onChangeStatusBase.CopyFrom((prefab as LogicStatusBase<S>).onChangeStatusBase);
			}

			base.Awake();
		}

		virtual public void OnPostAwake()
		{
			if (Application.isPlaying && DataManager.instance)
				DataManager.instance.ReplaceDataContainer(prefab, this);
		}
		#endregion

		/// <summary>
		/// Leaves the current logic before restart serialization begins; the other restart steps
		/// finish at once.
		/// </summary>
		virtual public IEnumerator _ProcessRestart_PrepareSerialization()
		{
			LeaveLogic();

			yield break;
		}

		virtual public IEnumerator _ProcessRestart_Serialize()
		{
			yield break;
		}

		virtual public IEnumerator _ProcessRestart_EndSession()
		{
			yield break;
		}

		virtual public IEnumerator _ProcessRestart_StartSession()
		{
			yield break;
		}

		#region AdminGUIBehaviour
		virtual public void OnDrawAdmin() { }

		virtual public void OnDrawAdminHeader() { }
		#endregion
	}
}
