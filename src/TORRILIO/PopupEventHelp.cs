namespace TORRILIO
{
	using NorneFen;
	using NorneFen.UI;

	public class PopupEventHelp : PopupEvent
	{
		#region < Member Variables & Methods >

		public int tabIndex;

		/// <summary>
		/// A help shows its page once for its character, however often the game throws it.
		/// </summary>
		public override bool showsOnce => true;

		protected override void OnThrowEvent ()
		{
			base.OnThrowEvent ();

			// A help thrown as the help dialog itself shows its page at once.
			ShowPage (mThrownDialog as UIDlgHelp);
		}

		protected override void OnOpenEvent ()
		{
			base.OnOpenEvent ();

			// The tab is set after base opens the dialog.
			ShowPage (mOpenedDialog as UIDlgHelp);
		}

		void ShowPage (UIDlgHelp dlgHelp)
		{
			if (dlgHelp && dlgHelp.toggleTabs)
				dlgHelp.toggleTabs.ActivateTab (tabIndex);
		}

		#endregion
	}
}
