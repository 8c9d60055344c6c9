/*
 * Plays event dialogs named in the inspector: one when the event is thrown and another when it is
 * opened. Opening stops the thrown dialog. Both dialogs are kept in protected fields so subclasses
 * can fill them after the base call.
 */
namespace TORRILIO
{
	using NorneFen.UI;

	public class PopupEvent : NorneFen.Event.PopupEvent
	{
		#region < Member Variables & Methods >

		[DialogType]
		public string dialogThrow;
		[DialogType]
		public string dialogOpen;

		protected DlgEvent mThrownDialog;
		protected DlgEvent mOpenedDialog;

		protected override void OnThrowEvent ()
		{
			base.OnThrowEvent ();
			// The owner is set after the base throw, so it is always the local character.
			owner = D.selfCharacter;

			if (!string.IsNullOrEmpty (dialogThrow))
				mThrownDialog = DlgEvent.PlayEvent (dialogThrow);
		}

		protected override void OnOpenEvent ()
		{
			base.OnOpenEvent ();

			// 알림 팝업 종료.
			if (mThrownDialog)
			{
				mThrownDialog.StopEvent ();
				mThrownDialog = null;
			}

			if (string.IsNullOrEmpty (dialogOpen))
				return;

			// 다이얼로그 오픈.
			mOpenedDialog = DlgEvent.PlayEvent (dialogOpen);
		}

		#endregion
	}
}
