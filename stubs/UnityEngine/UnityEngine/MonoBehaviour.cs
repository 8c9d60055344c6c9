// Stand-in for Unity's UnityEngine.MonoBehaviour: the base of the scripts. The player finds
// their messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy and the
// application messages) by reflection, private ones too, and runs their coroutines and
// invoked methods.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken;
		internal bool mStarted;
		internal bool mEnableSent;

		public bool useGUILayout { get; set; }

		public static void print(object message)
		{
			Debug.Log(message);
		}

		#region Coroutines
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return UnityPlayer.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = UnityPlayer.CallForRoutine(this, methodName, value);
			return routine != null ? UnityPlayer.StartCoroutine(this, routine, methodName) : null;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			UnityPlayer.StopCoroutines(this, c => c.root == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			UnityPlayer.StopCoroutines(this, c => c == routine);
		}

		public void StopCoroutine(string methodName)
		{
			UnityPlayer.StopCoroutines(this, c => c.methodName == methodName);
		}

		public void StopAllCoroutines()
		{
			UnityPlayer.StopCoroutines(this, c => true);
		}
		#endregion

		#region Invoke
		public void Invoke(string methodName, float time)
		{
			UnityPlayer.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			UnityPlayer.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			UnityPlayer.CancelInvoke(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			UnityPlayer.CancelInvoke(this, methodName);
		}

		public bool IsInvoking()
		{
			return UnityPlayer.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return UnityPlayer.IsInvoking(this, methodName);
		}
		#endregion
	}
}
