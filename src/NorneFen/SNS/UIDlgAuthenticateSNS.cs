/*
 * Dialog that makes the player type a localized confirmation word before OK reports the platform
 * and connectedUserId. OnClickConfirm checks the typed text and sets isConfirmed, which OnClickOK
 * requires. mClicked records that a button closed the dialog, so closing it any other way raises
 * onClickCancel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.SNS
{
    public class UIDlgAuthenticateSNS : UI.DlgCommon
    {
        public ISNSPlatformBase snsPlatform;
        public Guid connectedUserId;

        public InputField inputField;
        
        [Localization]
        public string incorrectInputConfirm;
        [Localization]
        public string notConfirmed;

        bool mIsConfirmed = false;

        [DataObservable]
        public  bool isConfirmed
        {
            get
            {
                return this.mIsConfirmed;
            }

            set
            {
                this.CheckUpdateData("isConfirmed", ref this.mIsConfirmed, value);
            }
        }

        [Localization]
        public string confirmText;

        string mConnectedDescription = string.Empty;

        [DataObservable]
        public  string connectedDescription
        {
            get
            {
                return this.mConnectedDescription;
            }

            set
            {
                this.CheckUpdateData("connectedDescription", ref this.mConnectedDescription, value);
            }
        }

        public EventDelegates2<ISNSPlatformBase, Guid>   onClickOK = new EventDelegates2<ISNSPlatformBase, Guid>();
        public EventDelegates1<ISNSPlatformBase>   onClickCancel = new EventDelegates1<ISNSPlatformBase>();

        bool mClicked = false;

        protected override void OnCloseDialog()
        {
            base.OnCloseDialog();

            // Closing by any route other than the two buttons counts as a cancel.
            if (!this.mClicked)
                this.onClickCancel.Invoke(this.snsPlatform);
        }

        [DataFunction]
        public void OnClickConfirm()
        {
            if (!this.inputField || string.IsNullOrEmpty(this.confirmText))
                return;
            
            var enLocalization = LocalizationManager.instance.Get(this.confirmText);

            // The comparison ignores case by lowering both sides. A wrong entry clears the field
            // and shows a popup when incorrectInputConfirm is set.
            this.isConfirmed = (this.inputField.text.ToLower() == enLocalization.ToLower());
            if (!this.isConfirmed)
            {
                this.inputField.text = string.Empty;
                if (!string.IsNullOrEmpty(this.incorrectInputConfirm))
                    ManagerBase<UI.UIManager>.instance.AddPopupMessage(LocalizationManager.instance.Get(this.incorrectInputConfirm));
            }
        }

        [DataFunction]
        public void OnClickOK()
        {
            if (!this.isConfirmed)
            {
                if (!string.IsNullOrEmpty(this.notConfirmed))
                    ManagerBase<UI.UIManager>.instance.AddPopupMessage(LocalizationManager.instance.Get(this.notConfirmed));

                return;
            }

            // mClicked is set before CloseDialog so OnCloseDialog does not raise onClickCancel,
            // and onClickOK fires only after the dialog is closed.
            this.mClicked = true;
            this.CloseDialog();

            this.onClickOK.Invoke(this.snsPlatform, this.connectedUserId);
        }

        [DataFunction]
        public void OnClickCancel()
        {
            // Set first so that onClickCancel is raised here once, and not also from OnCloseDialog
            // if that runs during CloseDialog.
            this.mClicked = true;
            this.CloseDialog();

            this.onClickCancel.Invoke(this.snsPlatform);
        }
    }
}
