namespace TORRILIO
{
	using NorneFen;
	using NorneFen.UI;

	public class PopupEventHelp : PopupEvent
	{
		#region < Member Variables & Methods >

		public int tabIndex;

		protected override void OnOpenEvent ()
		{
			base.OnOpenEvent ();

			// The tab is set after base opens the dialog.
			var dlgHelp = mOpenedDialog as UIDlgHelp;
			if (dlgHelp && dlgHelp.toggleTabs)
				dlgHelp.toggleTabs.ActivateTab (tabIndex);
		}

		#endregion
	}
}
