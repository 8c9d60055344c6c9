/*
 * Adds localized text to the base event dialogs, set after the base has created them. It also
 * answers their button through an event type; only LoginSNS does anything, opening the settings
 * dialog.
 */
namespace TORRILIO
{
	using UnityEngine;
	using NorneFen;
	using NorneFen.UI;

	public class PopupEventCommon : PopupEvent
	{
		#region < Member Variables & Methods >

		public EventType eventType;

		[Localization]
		public string throwMessage;
		[Localization]
		public string openMessage;

		protected override void OnThrowEvent ()
		{
			base.OnThrowEvent ();

			// Text is set only when a message is given and the dialog exists, so an empty message
			// keeps the dialog's own text.
			if (!string.IsNullOrEmpty (throwMessage) && mThrownDialog)
				mThrownDialog.text = throwMessage;
		}

		protected override void OnOpenEvent ()
		{
			base.OnOpenEvent ();

			if (!string.IsNullOrEmpty (openMessage) && mOpenedDialog)
				mOpenedDialog.text = openMessage;
		}

		#endregion

		#region < Dialog >

		public void OnClickDialogButton ()
		{
			switch (eventType)
			{
				case EventType.LoginSNS:
					// The static category is set before opening, so the settings dialog starts on
					// its Game category.
					UIDlgSettings.settingCategory = SettingCategory.Game;
					ManagerBase< DialogManager >.instance.OpenDialog< UIDlgSettings > ("Settings");
					break;

				case EventType.BossPoint:
					break;

				case EventType.SpawnBoss:
					break;
					
				case EventType.Mimic:
					break;

				case EventType.OracleEye:
					break;

				case EventType.MonsterTicket:
					break;
			}
		}

		public enum EventType
		{
			LoginSNS,
			BossPoint,
			SpawnBoss,
			Mimic,
			OracleEye,
			MonsterTicket,
		}

		#endregion
	}
}
