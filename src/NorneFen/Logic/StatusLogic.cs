using UnityEngine;
using System.Collections.Generic;

namespace NorneFen.Logic
{
	// -----------------------------------
	// StatusLogic
	// -----------------------------------
	/// <summary>
	/// A logic that runs through statuses. Entering it enters the status after 'None'; each frame
	/// CheckStatus moves it on once the status is done, and it leaves after its last status.
	/// </summary>
	public abstract class StatusLogic : LogicBase
	{
		#region Properties

		/// <summary>
		/// Raised with the logic and the old and new status index on every status change.
		/// </summary>
		public EventDelegates3<StatusLogic, int, int> onChangeStatusBase = new EventDelegates3<StatusLogic, int, int>();

		public abstract string[] statusNames { get; }

		public abstract int statusIndex { get; }

		/// <summary>
		/// Name of the current status.
		/// </summary>
		public string statusName
		{
			get
			{
				var names = statusNames;
				var index = statusIndex;
				if (names == null || index < 0 || index >= names.Length)
					return string.Empty;
				return names[index];
			}
		}

		/// <summary>
		/// An active status logic is processing while a status follows the current one, so it moves
		/// on when the current status is done and leaves when its last status is done.
		/// </summary>
		public override bool isProcessing
		{
			get { return base.isProcessing && statusIndex + 1 < StatusCount(); }
		}

		#endregion

		#region Status

		public abstract bool HasStatus();

		public abstract int StatusCount();

		public abstract void GetSubLogics(int i, out string statusName, out List<LogicBase> subLogics);

		public abstract string GetCurrentStatus();

		/// <summary>
		/// Moves on to the next status, or leaves, once the current status and its sub-logics are
		/// done.
		/// </summary>
		public abstract void CheckStatus();

		public abstract void EnterStatus(int status);

		public abstract void EnterStatus(string statusName);

		public abstract void GoNextStatus();

		protected void CallChangeStatus(int prevStatus, int nextStatus)
		{
			onChangeStatusBase.Invoke(this, prevStatus, nextStatus);
		}

		#endregion

		#region Logic

		public override void EnterLogic()
		{
			if (replacement)
			{
				replacement.EnterLogic();
				return;
			}

			if (mActive)
				return;

			base.EnterLogic();

			// The first status is the one after 'None'.
			if (mActive && statusIndex == 0)
				GoNextStatus();
		}

		#endregion

		#region MonoBehaviour

		protected virtual void Update()
		{
			CheckStatus();
		}

		#endregion
	}
}
