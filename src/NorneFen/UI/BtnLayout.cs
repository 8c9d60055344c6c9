/*
 * Cycles a Layout through a fixed list of layout names on each click: it finds the layout's
 * current name in the list and applies the next one, wrapping to the first after the last.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace NorneFen.UI {
    //================================================================================
    // BtnLayout
    // LayoutChangeButton
    //================================================================================
    [AddComponentMenu("NorneFen/NorneFen.UI.BtnLayout")]
    public class BtnLayout : ButtonBase {
        public Layout layout;
        public string[] layoutNames = new string[0];

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected override void _OnPointerClick(PointerEventData eventData) {
            if (!layout || layoutNames.Length == 0) {
                return;
            }

            // If the current name is not in the list, nothing is applied. With names A, B, C and
            // current C, index 2 gives (2+1)%3 = 0, so A is applied.
            for (int i=0; i<layoutNames.Length; ++i) {
                if (layoutNames[i] == layout.currentLayoutName) {
                    layout.ApplyaLayout(layoutNames[(i + 1) % layoutNames.Length]);
                    break;
                }
            }
        }
    }
}
