/*
 * Records the character's level when the event is thrown and shows it in the level-up dialogs. The
 * open view shows this stored level, not the level at the time of opening.
 */
namespace TORRILIO
{
	using NorneFen;
	using Newtonsoft.Json;

	public class PopupEventLevelUp : PopupEvent
	{
		#region < Member Variables & Methods >

		/// <summary>
		/// Marked for JSON serialization and observable data, so the recorded level can be saved
		/// and bound.
		/// </summary>
		[DataObservable, JsonProperty]
		public int level;

		public override void Clear ()
		{
			base.Clear ();

			// 레벨 초기화.
			level = 0;
		}

		protected override void OnThrowEvent ()
		{
			base.OnThrowEvent ();

			if (D.selfCharacter)
				level = (int)D.selfCharacter.levelContainer.Level;

			var dlgDetail = mThrownDialog as UIDlgEventLevelUp;
			if (dlgDetail)
				dlgDetail.SetEvent (D.selfCharacter, level);
		}

		protected override void OnOpenEvent ()
		{
			base.OnOpenEvent ();

			var dlgDetail = mOpenedDialog as UIDlgEventLevelUp;
			if (dlgDetail)
			{
				// Uses the event's owner cast to Character; this is null if the owner is not a
				// Character.
				dlgDetail.SetEvent (owner as Character, level);
				dlgDetail.isDetail = true;
			}
		}

		#endregion
	}
}
