/*
 * Repeatedly opens and closes dialogs on a timer, started and stopped from editor buttons. The two
 * public toggles flip a flag and start a coroutine that loops while the flag stays set. One loop
 * opens a named dialog. The other clicks a structure and waits for whatever dialog rises to the
 * top. Both loops pass the dialog to ProcessDialog, which clicks the first item in shop or bag
 * dialogs and can flash a second named dialog. Every step waits toggleTime between actions.
 * Clearing a flag ends its loop only at the next loop check, after the current cycle finishes.
 */
namespace TORRILIO
{
	using System.Collections;
	using UnityEngine;
	using NorneFen;
	using NorneFen.UI;

	public class CrashTester : MonoBehaviour
	{
		#region < Member Methods >

		[DialogType]
		public string toggleDialog;
		[DialogType]
		public string toggleDialog2;
		public StructureType toggleStructure;
		public float toggleTime;

		[EditorButton ("ToggleDialog", "ToggleDialog", "StopToggleDialog")]
		public bool _toggleDialog;

		[EditorButton ("ToggleStructure", "ToggleStructure", "ToggleStructure")]
		public bool _toggleStructure;

		/// <summary>
		/// Each call flips the flag; a coroutine starts only on the turn-on call, and the turn-off
		/// call lets the running loop exit at its next check.
		/// </summary>
		public void ToggleDialog ()
		{
			_toggleDialog = !_toggleDialog;

			if (_toggleDialog)
				StartCoroutine (ProcessToggleDialog ());
		}

		IEnumerator ProcessToggleDialog ()
		{
			while (_toggleDialog)
			{
				// The dialog opens by the name in toggleDialog on every pass, so one cycle is:
				// open, item handling, wait, close, wait.
				DialogBase dialog = ManagerBase< DialogManager >.instance.OpenDialog<DialogBase> (toggleDialog);

				// 추가 처리.
				yield return ProcessDialog (dialog);

				yield return new WaitForSeconds (toggleTime);

				dialog.CloseDialog ();
				yield return new WaitForSeconds (toggleTime);
			}
		}

		public void ToggleStructure ()
		{
			_toggleStructure = !_toggleStructure;

			if (_toggleStructure)
				StartCoroutine (ProcessToggleStructure ());
		}

		IEnumerator ProcessToggleStructure ()
		{
			while (_toggleStructure)
			{
				// 추가 처리.
				yield return ProcessDialog2 ();

				// 건물 선택.
				UIStructure.ClickStructure (toggleStructure);

				// 다이얼로그 대기.
				DialogBase dialog = null;
				// Polls once per frame until the dialog manager reports a top dialog, since the
				// click on the structure may open its dialog later.
				while (!dialog)
				{
					yield return null;
					dialog = ManagerBase< DialogManager >.instance.topDialog;
				}

				// 추가 처리.
				yield return ProcessDialog (dialog);

				// The dialog may already have been destroyed during item handling, so it is tested
				// again before closing.
				if (dialog)
					dialog.CloseDialog ();

				yield return new WaitForSeconds (toggleTime);
			}
		}

		IEnumerator ProcessDialog (DialogBase dialog)
		{
			// Only shop and bag dialogs get item handling; every dialog, these included, then goes
			// through ProcessDialog2.
			if (dialog is UIDlgItemShop)
				yield return ProcessItemShop (dialog as UIDlgItemShop);

			else if (dialog is UIDlgItemBag)
				yield return ProcessItemBag (dialog as UIDlgItemBag);

			yield return ProcessDialog2 ();
		}

		IEnumerator ProcessItemShop (UIDlgItemShop dialog)
		{
			UIShopListItem uiItem = null;
			// The list can fill some frames after the dialog opens, so this waits a frame at a
			// time until cell (0, 0) holds a shop item.
			while (!uiItem)
			{
				yield return null;
				uiItem = dialog.uiShopList.GetItem (0, 0) as UIShopListItem;
			}

			uiItem.OnClickItem ();

			yield return ProcessDialog2 ();

			// 다이얼로그가 추가로 출력되고 있는 경우.
			if (ManagerBase< DialogManager >.instance.topDialog != dialog)
				ManagerBase< DialogManager >.instance.topDialog.CloseDialog ();
		}

		IEnumerator ProcessItemBag (UIDlgItemBag dialog)
		{
			UIItemBagItem uiItem = null;
			while (!uiItem)
			{
				yield return null;
				uiItem = dialog.uiItemBag.GetItem (0, 0) as UIItemBagItem;
			}

			uiItem.OnClickItem ();

			yield return ProcessDialog2 ();

			// 다이얼로그가 추가로 출력되고 있는 경우.
			if (ManagerBase< DialogManager >.instance.topDialog != dialog)
				ManagerBase< DialogManager >.instance.topDialog.CloseDialog ();
		}

		/// <summary>
		/// With toggleDialog2 empty this only waits toggleTime; otherwise it opens, holds and
		/// closes that dialog, e.g. 0.5 s toggleTime gives 1.5 s in total.
		/// </summary>
		IEnumerator ProcessDialog2 ()
		{
			// 다이얼로그가 추가로 출력되는 시간.
			yield return new WaitForSeconds (toggleTime);

			if (string.IsNullOrEmpty (toggleDialog2))
				yield break;

			DialogBase dialog = ManagerBase< DialogManager >.instance.OpenDialog<DialogBase> (toggleDialog2);
			if (!dialog)
				yield break;

			// 다이얼로그가 추가로 출력된 후 생존 시간.
			yield return new WaitForSeconds (toggleTime);

			// 닫기.
			dialog.CloseDialog ();

			// 다이얼로그가 닫히는 시간.
			yield return new WaitForSeconds (toggleTime);
		}

		#endregion
	}
}
