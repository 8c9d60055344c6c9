using System.Collections;
using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Dialog that plays an event: it runs ProcessPrePlayEvent and ProcessPlayEvent, then closes.
	/// The base play waits duration seconds, or until the dialog is closed when duration is 0.
	/// </summary>
	public class DlgEvent : DlgCommon
	{
		/// <summary>
		/// Event dialogs open now; counted from Awake to close.
		/// </summary>
		public static int eventDialogCount { get; private set; }

		public float duration = 0f;

		private Coroutine mEventRoutine;
		private bool mCounted;

		/// <summary>
		/// Opens the dialog of that name and plays its event; null when it is not a DlgEvent.
		/// </summary>
		public static DlgEvent PlayEvent(string dialogType)
		{
			if (!DialogManager.instance)
				return null;

			DlgEvent dialog = DialogManager.instance.OpenDialog<DlgEvent>(dialogType);
			if (dialog)
				dialog.PlayEvent();
			return dialog;
		}

		#region UGUI Event Functions
		protected override void Awake()
		{
			base.Awake();

			eventDialogCount++;
			mCounted = true;
		}
		#endregion

		protected override void OnCloseDialog()
		{
			if (mCounted)
				eventDialogCount--;
			mCounted = false;

			base.OnCloseDialog();
		}

		public void PlayEvent()
		{
			if (mEventRoutine != null)
				StopCoroutine(mEventRoutine);
			mEventRoutine = StartCoroutine(ProcessEvent());
		}

		/// <summary>
		/// Ends the event and closes the dialog.
		/// </summary>
		public void StopEvent()
		{
			if (mEventRoutine != null)
				StopCoroutine(mEventRoutine);
			mEventRoutine = null;

			CloseDialog();
		}

		protected virtual IEnumerator ProcessPrePlayEvent()
		{
			yield break;
		}

		protected virtual IEnumerator ProcessPlayEvent()
		{
			if (duration > 0f)
			{
				yield return new WaitForSeconds(duration);
			}
			else
			{
				while (!closeCalled)
					yield return null;
			}
		}

		private IEnumerator ProcessEvent()
		{
			yield return ProcessPrePlayEvent();
			yield return ProcessPlayEvent();

			mEventRoutine = null;
			CloseDialog();
		}
	}
}
