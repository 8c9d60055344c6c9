/*
 * Keys events by string names kept in an editable list. The "None" name is added after awake, so
 * it is always in the list, yet validation rejects it like an empty name. Closing a popup event
 * starts the main layout's post-play step, but only after every event popup has closed.
 */
namespace TORRILIO
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using NorneFen;
	using NorneFen.UI;

	public class EventManager : NorneFen.Event.EventManagerGeneric< string >
	{
		#region < Singleton >

		public new static EventManager instance
		{
			// Returns null when the shared singleton is not this subclass, since it uses an
			// as-cast.
			get { return NorneFen.Event.EventManagerGeneric< string >.instance as EventManager; }
		}

		#endregion

		#region < Member Methods >

		public static readonly string noEvent = "None";

		[AdvancedList]
		public List< string > eventTypes = new List< string > ();

		public bool IsValidEventType (string eventType)
		{
			if (string.IsNullOrEmpty (eventType))
				return false;

			if (eventType == noEvent)
				return false;

			// Checks the singleton's list rather than this object's own list, and logs an error
			// only for names that are neither empty nor "None".
			if (!instance.eventTypes.Contains (eventType))
			{
				LogMon.LogError ("EventManager.HasEvent : Invalid EventType (" + eventType + ")");
				return false;
			}

			return true;
		}

		public override IList GetEventTypes ()
		{
			return eventTypes;
		}

		public override void OnPostAwake ()
		{
			base.OnPostAwake ();

			// 이벤트 없음.
			if (!eventTypes.Contains (noEvent))
				eventTypes.Add (noEvent);
		}

		public void OnClosePopupEvent ()
		{
			StartCoroutine (ProcessClosePopupEvent ());
		}

		/// <summary>
		/// The count check happens before the main layout is asked, so post-play processing waits
		/// until the last event popup is closed.
		/// </summary>
		protected IEnumerator ProcessClosePopupEvent ()
		{
			// 팝업 출력 중.
			if (DlgEvent.eventDialogCount > 0)
				yield break;

			// 후처리 요청.
			if (UIMainLayout.instance)
				yield return UIMainLayout.instance.ProcessPostPlayEvent ();
		}

		#endregion
	}
}
