using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace NorneFen.UI
{
	/// <summary>
	/// A label button of a DlgCommon, made by AddLabelButton: a click calls the handler given there
	/// with the dialog and clickArg, then closes the dialog when the button is a cancel button.
	/// </summary>
	public class DialogButton : ButtonBase
	{
		public Text text;

		/// <summary>
		/// Passed to the click handler as its second argument.
		/// </summary>
		[NonSerialized]
		public object clickArg;

		public DlgCommon dialog { get; private set; }
		public bool isCancel { get; private set; }

		private Action<DialogBase, object> mOnClick;

		public void SetupButton(DlgCommon dialog, string label, bool isCancel, Action<DialogBase, object> onClick)
		{
			this.dialog = dialog;
			this.isCancel = isCancel;
			mOnClick = onClick;

			if (text)
				text.text = LocalizationManager.instance.Get(label);
		}

		protected override void _OnPointerClick(PointerEventData eventData)
		{
			base._OnPointerClick(eventData);

			// Clicks on a closing dialog, or while its buttons are disabled, do nothing.
			if (!dialog || dialog.closeCalled || dialog.disableButtons)
				return;

			if (mOnClick != null)
				mOnClick(dialog, clickArg);

			if (isCancel && dialog)
				dialog.CloseDialog();
		}
	}
}
