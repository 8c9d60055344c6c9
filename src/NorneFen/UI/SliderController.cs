/*
 * Moves a Slider or a filled Image toward a target value at set rates, and colours a set of
 * Graphics by the shown value. Setting value clamps it to 0..1 and stores targetValue. LateUpdate
 * then moves the shown value (_value) toward the target by speedUp or speedDown per second, or
 * jumps straight there when that speed is zero or less. While a Slider shows a value inside
 * flickerValueRange, the Graphics instead flicker between two colours, with a period lerped from
 * flickerTimeRange; outside that range they take the min-to-max colour. In the editor, LateUpdate
 * only looks up the Slider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI {
    //================================================================================
    // SliderController
    //================================================================================
    [ExecuteInEditMode]
    public class SliderController : MonoBehaviour {
        public bool debug;

        public Slider slider;
        public Image image;

        public bool changeColor;
        public Graphic[] coloredComponents = new Graphic[0];
        public Color minValueColor = Color.white;
        public Color maxValueColor = Color.white;

        public bool flicker;
        public Vector2 flickerValueRange;
        public Vector2 flickerTimeRange;
        public Color flickerColor1 = Color.white;
        public Color flickerColor2 = Color.red;

        public float speedUp = 2f;
        public float speedDown = 2f;

        Dictionary<Graphic, Color> mOriginColorDict = new Dictionary<Graphic, Color>();

        /// <summary>
        /// float.MinValue marks the target as unset; the value getter then seeds it from the shown
        /// value, so the first read does not start a move.
        /// </summary>
        [NonSerialized]
        public float targetValue = float.MinValue;

        float mFlickerTime;
        /// <summary>
        /// Either +1 or -1, so the flicker phase runs forward or backward.
        /// </summary>
        float mFlickerTimeScale = 1f;
        bool mFlickered;

        //------------------------------------------------------------
        // Variables
        //------------------------------------------------------------
        public float _value {
            get {
                // Reads the Slider first, then the Image fill; the setter writes both when both
                // are linked.
                if (slider) {
                    return slider.value;
                } else if (image) {
                    return image.fillAmount;
                }
                return 0f;
            }
            set {
                if (debug) {
                    Debug();
                }
                if (slider) {
                    slider.value = value;
                }
                if (image) {
                    image.fillAmount = value;
                }
            }
        }

        public bool isFlickering {
            get {
                // True only with a Slider linked, so an Image alone never flickers. Both ends of
                // the range count as inside.
                return slider && flicker && (_value >= flickerValueRange.x && _value <= flickerValueRange.y);
            }
        }

        public virtual float value {
            get {
                if (targetValue == float.MinValue) {
                    targetValue = _value;
                }
                return targetValue;
            }
            set {
                if (debug) {
                    Debug();
                }
                value = Mathf.Clamp01(value);
                // Because clamping comes first, setting 1.5 after 1 counts as unchanged and
                // returns early.
                if (targetValue == value) {
                    return;
                }
                targetValue = value;

                // A speed of zero or less in the direction of change makes the shown value jump at
                // once; otherwise LateUpdate animates it. Colours are refreshed from the shown
                // value, not the target.
                if (_value > targetValue && speedDown <= 0f) {
                    _value = targetValue;
                } else if (_value < targetValue && speedUp <= 0f) {
                    _value = targetValue;
                }
                UpdateColor(_value);
            }
        }

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected virtual void Awake() {
            for (int i=0; i<coloredComponents.Length; ++i) {
                if (coloredComponents[i]) {
                    // Original colours are captured once here for RevertColors; Graphics added to
                    // the array later have no stored colour and are not reverted.
                    mOriginColorDict.Add(coloredComponents[i], coloredComponents[i].color);
                }
            }
        }

        //------------------------------------------------------------
        // public function
        //------------------------------------------------------------
        public Color GetColor(float value) {
            return Color.Lerp(minValueColor, maxValueColor, value);
        }
        public Color GetFlickerColor(float value) {
            return Color.Lerp(flickerColor1, flickerColor2, value);
        }
        public void RevertColors() {
            for (int i=0; i<coloredComponents.Length; ++i) {
                if (!coloredComponents[i])
                    continue;
                Color originColor;
                if (mOriginColorDict.TryGetValue(coloredComponents[i], out originColor)) {
                    if (coloredComponents[i].color != originColor) {
                        coloredComponents[i].color = originColor;
                    }
                }
            }
        }

        public void UpdateColor(float value) {
            // With changeColor off, colours are left alone, except that a flicker still showing is
            // undone by restoring the colours captured in Awake.
            if (!changeColor) {
                if (mFlickered) {
                    RevertColors();
                }
                return;
            }

            var color = GetColor(value);
            for (int i=0; i<coloredComponents.Length; ++i) {
                if (coloredComponents[i]) {
                    coloredComponents[i].color = color;
                }
            }
        }
        public void UpdateFlickerColor(float value) {
            if (!flicker) {
                return;
            }

            var color = GetFlickerColor(value);
            for (int i=0; i<coloredComponents.Length; ++i) {
                if (coloredComponents[i]) {
                    coloredComponents[i].color = color;
                }
            }
        }

        //------------------------------------------------------------
        // internal function
        //------------------------------------------------------------
        protected void Debug() {
        }

        protected virtual void LateUpdate() {
            if (!Application.isPlaying) {
                if (!slider) {
                    slider = GetComponent<Slider>();
                }
                return;
            }
            if (debug) {
                Debug();
            }

            // Reading value here also seeds targetValue on the first frame. At the target, the
            // flicker keeps running while in range, and mFlickered records whether UpdateColor
            // must revert it later.
            if (_value == value) {
                if (isFlickering) {
                    UpdateFlicker();
                    mFlickered = true;

                } else {
                    mFlickered = false;
                }
                return;

            } else if (_value > targetValue) {
                // speedDown is in units per second. At 2, a drop from 1 to 0.5 takes 0.25 seconds,
                // and Max keeps the value from passing the target.
                if (speedDown > 0f) {
                    _value = Mathf.Max(targetValue, _value - speedDown * Time.deltaTime);
                } else {
                    _value = targetValue;
                }

            } else {
                if (speedUp > 0f) {
                    _value = Mathf.Min(targetValue, _value + speedUp * Time.deltaTime);
                } else {
                    _value = targetValue;
                }
            }

            if (isFlickering) {
                UpdateFlicker();
                mFlickered = true;
            } else {
                UpdateColor(_value);
                mFlickered = false;
                // Leaving the flicker range resets the phase to zero, so the next flicker starts
                // near flickerColor1.
                mFlickerTime = 0f;
            }
        }

        protected virtual void UpdateFlicker() {
            // The period follows where the value sits in the range. With range 0..0.3, times
            // 0.2..1 and a value of 0.15, the period is 0.6 seconds per sweep.
            float flickerAlpha = Mathf.InverseLerp(flickerValueRange.x, flickerValueRange.y, _value);
            float clickerTime = Mathf.Lerp(flickerTimeRange.x, flickerTimeRange.y, flickerAlpha);
            if (clickerTime <= 0f) {
                mFlickerTime = 0f;
                UpdateFlickerColor(0f);
                return;
            }

            // Unscaled time keeps the flicker running when Time.timeScale is zero.
            mFlickerTime += Time.unscaledDeltaTime * mFlickerTimeScale;
            // Bounces the phase between 0 and clickerTime, reflecting any overshoot; with a period
            // of 0.5 a time of 0.6 becomes 0.4 running backward. A period of zero or less is
            // handled above and never reaches this loop.
            while (mFlickerTime < 0f || mFlickerTime > clickerTime) {
                if (mFlickerTime >= clickerTime) {
                    mFlickerTimeScale = -1f;
                    mFlickerTime = clickerTime - (mFlickerTime - clickerTime);

                } else if (mFlickerTime <= 0f) {
                    mFlickerTimeScale = 1f;
                    mFlickerTime = -mFlickerTime;
                }
            }
            // Phase divided by period gives the colour blend: 0 is flickerColor1 and 1 is
            // flickerColor2.
            UpdateFlickerColor(mFlickerTime / clickerTime);
        }
    }
}
