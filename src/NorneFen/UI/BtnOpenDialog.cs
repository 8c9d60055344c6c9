/*
 * Opens a dialog through the shared DialogManager on click, passing this button's transform, and
 * keeps the returned dialog in the dialog property.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace NorneFen.UI {
    [AddComponentMenu("NorneFen/NorneFen.UI.BtnOpenDialog")]
    public class BtnOpenDialog : ButtonBase {
        [DialogType] public string dialogType;

        /// <summary>
        /// Subclasses can override this to pick the dialog some other way. An empty name stops the
        /// click before DialogManager is checked.
        /// </summary>
        public virtual string dialogName {
            get { return dialogType; }
        }
        public DialogBase dialog { get; protected set; }

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected override void _OnPointerClick(PointerEventData eventData) {
            if (string.IsNullOrEmpty(dialogName)) {
                return;
            }
            if (DialogManager.instance) {
                dialog = DialogManager.instance._OpenDialog(dialogName, transform);
            }
        }
    }
}
