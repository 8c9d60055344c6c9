/*
 * Dot gauge that lights dots from a 0..1 value and, through ImageDots, places the thumb at the
 * same fraction of the row. Setting value refreshes both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI {
    public class ImageGauge : ImageDots {
        float mValue;

        public override float _alpha {
            get { return value; }
        }

        public float value {
            get { return mValue; }
            set {
                mValue = value;
                Refresh();
            }
        }

        public override void Refresh() {
            base.Refresh();

            if (images.Count == 0) {
                return;
            }
            float baseValue = 1f / images.Count;
            for (int i=0; i<images.Count; ++i) {
                // Dot i lights once value reaches its centre. With 4 dots, each covers 0.25, so a
                // value of 0.4 passes the centres 0.125 and 0.375 and lights two dots.
                bool on = value >= (i + 0.5f) * baseValue;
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
