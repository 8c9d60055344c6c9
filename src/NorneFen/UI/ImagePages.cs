/*
 * Page indicator dots that light either every page up to the current one or only the current one,
 * with pages counted from startIndex. Through ImageDots, the thumb is placed on the current page's
 * dot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI {
    //================================================================================
    // ImagePages
    //================================================================================
    public class ImagePages : ImageDots {
        int mValue;

        public bool prevPageOn = true;  // default : prevPageOn(true) / onlyCurrentPageOn(false)
        public int startIndex;

        public override float _alpha {
            // Converts the page to 0..1 for the thumb; with 5 dots and startIndex 1, page 3 gives
            // 0.5. A single dot gives 0.
            get {
                if (images.Count <= 1) {
                    return 0f;
                }
                return (float)(value - startIndex) / (images.Count - 1);
            }
        }

        public int value {
            get { return mValue; }
            set {
                // The value is not clamped, so a page past the last dot lights every dot in the
                // default mode and none otherwise.
                mValue = value;
                Refresh();
            }
        }

        public override void Refresh() {
            base.Refresh();

            if (images.Count == 0) {
                return;
            }
            for (int i=0; i<images.Count; ++i) {
                bool on = false;
                if (prevPageOn) {
                    // Dot i stands for page startIndex + i. With startIndex 1 and value 3, dots 0
                    // to 2 light in the default mode and only dot 2 lights otherwise. A page below
                    // startIndex lights nothing.
                    on = (value - startIndex) >= i;
                } else {
                    on = (value - startIndex) == i;
                }
                if (on) {
                    if (onSprite) {
                        images[i].sprite = onSprite;
                    }
                    images[i].color = onColor;
                    
                } else {
                    if (offSprite) {
                        images[i].sprite = offSprite;
                    }
                    images[i].color = offColor;
                }
            }
        }
    }
}
