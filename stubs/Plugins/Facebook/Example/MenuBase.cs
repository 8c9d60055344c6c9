// Stand-in for the Facebook SDK example's Facebook.Unity.Example.MenuBase: a test menu drawn with
// Unity's immediate GUI. The subclass lays out its buttons in GetGui and passes the answers of
// its calls to HandleResult, which keeps the last one to show under the buttons.
using UnityEngine;

namespace Facebook.Unity.Example
{
	internal abstract class MenuBase : MonoBehaviour
	{
		private string mLastResult = string.Empty;

		protected abstract void GetGui();

		protected virtual void OnGUI()
		{
			GetGui();
			GUILayout.Label(mLastResult);
		}

		protected bool Button(string label)
		{
			return GUILayout.Button(label);
		}

		protected void HandleResult(IResult result)
		{
			if (result == null)
				mLastResult = "no answer";
			else if (!string.IsNullOrEmpty(result.Error))
				mLastResult = "failed: " + result.Error;
			else if (result.Cancelled)
				mLastResult = "cancelled";
			else
				mLastResult = "done: " + result.RawResult;

			Debug.Log(GetType().Name + " : " + mLastResult);
		}
	}
}
