/*
 * A help button that opens its dialog and, when that dialog is a UIDlgHelp with tabs, switches
 * tabs. An assigned item with a non-empty helpDialog supplies both the dialog name and the tab
 * index.
 */
using NorneFen.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TORRILIO
{
	public class UIBtnOpenHelp : BtnOpenDialog
	{
		public int tabIndex;
		public Item item;

		public override string dialogName
		{
			get
			{
				if (item && !string.IsNullOrEmpty(item.helpDialog))
				{
					return item.helpDialog;
				}
				return base.dialogName;
			}
		}

		protected override void _OnPointerClick(PointerEventData eventData)
		{
			base._OnPointerClick(eventData);
			// The cast yields null for other dialog types, so tab switching is skipped for them.
			var dialog = this.dialog as UIDlgHelp;
			if (dialog && dialog.toggleTabs)
			{
				if (item && !string.IsNullOrEmpty(item.helpDialog))
					dialog.toggleTabs.ActivateTab(item.helpTabIndex);
				else
					dialog.toggleTabs.ActivateTab(tabIndex);
			}
		}

		protected virtual void OpenHelpDialog(int tabIndex)
		{ }
	}
}
