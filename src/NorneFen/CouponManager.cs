/*
 * Runs the coupon redemption flow: a multi-field input dialog collects a code, the OK handler
 * joins the fields with dashes and sends the code with the user id kept on the dialog, and
 * OnResponseCoupon later shows a localized result. When showWaitDialog is on, sending and
 * responding bracket a wait state under the shared key "Coupon", so both sides must use the same
 * key. A successful redemption also refreshes every mailbox if a MailManager exists.
 */
using System;
using UnityEngine;

namespace NorneFen
{
    public class CouponManager : ManagerBase<CouponManager>
    {
        public int couponIdLength = 16;

        [UI.DialogType]
        public string inputDialog = "Dialog/InputCoupon";
        [Localization]
        public string inputDialogTitle = "Dialog/InputCoupon/Title";
        [Localization]
        public string inputDialogMessage = "Dialog/InputCoupon/Message";
        [Localization]
        public string inputDialogButtonOK = "Button/Send";
        [Localization]
        public string inputDialogButtonCancel = "Button/Cancel";

        [Localization]
        public string receiveDialogTitle = "Dialog/Coupon/Title";
        /// <summary>
        /// Key prefix that gets the result enum name appended, so a Success result looks up
        /// "Dialog/Coupon/Result/Success".
        /// </summary>
        [Localization]
        public string receiveDialogMessagePrefix = "Dialog/Coupon/Result/";
        [Localization]
        public string receiveDialogButton = "Button/Close";

        public bool showWaitDialog = true;

        public void OpenInputDialogSelfUser()
        {
            // Goes through the singleton instance rather than this object, and falls back to
            // Guid.Empty when no LoginManager exists.
            instance.OpenInputDialog(LoginManager.instance ? LoginManager.instance.selfUserId : Guid.Empty);
        }

        public virtual void OpenInputDialog(Guid userId)
        {
            UI.DlgMultiInput dlg = UI.DialogManager.instance.OpenDialog<UI.DlgMultiInput>(inputDialog);
            if (!dlg)
            {
                LogMon.LogError("CouponManager.OpenInputDialog() error : invalid dialog (" + inputDialog + ") !!!");
                return;
            }

            dlg.title = inputDialogTitle;
            dlg.text = inputDialogMessage;
            // The Guid stored here is unboxed again in OnClickInputOK, so userData must stay a
            // Guid.
            dlg.userData = userId;

            for (int i = 0; i < dlg.inputFields.Count; i++)
            {
                // Every field gets the same validator, which limits each field to four characters.
                dlg.inputFields[i].onValidateInput = OnValidateInput;
            }

            if (!string.IsNullOrEmpty(inputDialogButtonOK))
            {
                dlg.AddLabelButton(inputDialogButtonOK, false, OnClickInputOK);
            }

            if (!string.IsNullOrEmpty(inputDialogButtonCancel))
            {
                dlg.AddLabelButton(inputDialogButtonCancel, true);
            }
        }

        protected char OnValidateInput(string text, int charIndex, char addedChar)
        {
            // Rejects any character once the field already holds four; returning '\0' makes the
            // Unity input field drop the character.
            if (text.Length >= 4)
            {
                return '\0';    // invalid char
            }

            return addedChar;
        }

        protected virtual void OnClickInputOK(UI.DialogBase dlg, object arg)
        {
            UI.DlgMultiInput dlgCoupon = dlg as UI.DlgMultiInput;
            if (!dlgCoupon)
            {
                return;
            }

            string couponId = string.Empty;
            // Joins the fields in order with dashes, e.g. "ABCD", "EFGH", "IJKL" gives
            // "ABCD-EFGH-IJKL"; an empty field still adds its dash.
            for (int i = 0; i < dlgCoupon.inputFields.Count; i++)
            {
                if (i != 0)
                {
                    couponId += "-";
                }
                couponId += dlgCoupon.inputFields[i].text;
            }

            dlgCoupon.CloseDialog();

            if (showWaitDialog)
            {
                UI.DialogManager.instance.StartWaiting("Coupon");
            }
            Network.CouponRequest.Send((Guid)dlgCoupon.userData, couponId);
        }

        public virtual void OnResponseCoupon(System.Guid userId, string couponType, Network.CouponResult result)
        {
            if (showWaitDialog)
            {
                UI.DialogManager.instance.EndWaiting("Coupon");
            }
            // The localized text is then used as a format string, with couponType filling {0}.
            string localization = LocalizationManager.instance.Get(receiveDialogMessagePrefix + result.ToString());
            UI.DlgCommon dlg = UI.DialogManager.instance.OpenCommonDialog();
            dlg.title = receiveDialogTitle;
            dlg.text = string.Format(localization, couponType);
            if (!string.IsNullOrEmpty(receiveDialogButton))
            {
                dlg.AddLabelButton(receiveDialogButton, true);
            }

            // Refresh mailboxes
            if (result == Network.CouponResult.Success && Mail.MailManager.instance)
            {
                Mail.MailManager.instance.RefreshAllMailboxes();
            }
        }
    }
}
