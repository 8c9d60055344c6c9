/*
 * Copies the text of a linked Text component to the system clipboard on click, through the click
 * hook that ButtonBase calls from either the Button's onClick or a raw pointer click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace NorneFen.UI {
    //================================================================================
    // BtnCopy
    // CopyButton
    //================================================================================
    [AddComponentMenu("NorneFen/NorneFen.UI.BtnCopy")]
    public class BtnCopy : ButtonBase {
        public Text sourceText;

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected override void _OnPointerClick(PointerEventData eventData) {
            // With no linked Text, the click does nothing.
            if (!sourceText) {
                return;
            }
            GUIUtility.systemCopyBuffer = sourceText.text;
        }
    }
}
