/*
 * Remembers the common popup event that played it and forwards its button click to that event.
 */
namespace TORRILIO
{
	using UnityEngine;
	using NorneFen;
	using NorneFen.UI;

	public class UIDlgEventCommon : DlgEventTweener
	{
		#region < Property Methods & Variables >

		public PopupEventCommon popupEvent
		{
			get; private set;
		}

		public void PlayEvent (PopupEventCommon popupEvent)
		{
			// Stored before playing, so the event is already available if the button is pressed.
			this.popupEvent = popupEvent;
			PlayEvent ();
		}

		#endregion

		#region < Callbacks >

		public void OnClickButton ()
		{
			if (popupEvent)
				popupEvent.OnClickDialogButton ();
		}

		#endregion
	}
}
