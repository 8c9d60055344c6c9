/*
 * Scales a transform along an AnimationCurve while the effect plays. By default the target is the
 * parent transform rather than this one. The original local scale is saved when play starts and
 * restored on stop or when returning to the cache.
 */
using System.Collections.Generic;
using NorneFen;
using UnityEngine;
using Util = NorneFen.Util;

namespace NorneFen.FX
{
    [System.Serializable]
    public class FXScale : FXBase
    {
        [FXType]
        [SerializeField]
        string _fxType = "Scale";
        public override string fxType { get { return _fxType; } }

        public bool scaleParent = true;
        public AnimationCurve scaleCurve = AnimationCurve.Linear(0, 1, 1, 2);
        Vector3 mOriginScale;
        Transform mScaleTransform;

        /// <summary>
        /// With a duration of 0, it counts as playing for as long as a target transform is held.
        /// </summary>
        public override bool isPlaying { get { return mScaleTransform && (duration == 0 || elapsedTime >= 0 && elapsedTime < duration); } }

        protected override void OnReturnToCache()
        {
            base.OnReturnToCache();
            if (mScaleTransform)
            {
                mScaleTransform.localScale = mOriginScale;
                mScaleTransform = null;
            }
        }

        protected override void Update()
        {
            base.Update();
            if (!mScaleTransform || fxStatus != Status.Playing) return;
            // Time is normalised to 0..1 over the duration, and the result sets an absolute
            // uniform scale that ignores the saved original. For example, with the default curve,
            // a duration of 2 and 1 second elapsed: t = 0.5, so the scale is 1.5 on all axes.
            var time = duration == 0f ? 0f : elapsedTime / duration;
            mScaleTransform.localScale = Vector3.one * scaleCurve.Evaluate(time);
        }

        protected override bool _Play(System.Action<FXBase> onPrePlay = null, System.Action<FXBase> onPostPlay = null, List<Transform> transforms = null)
        {
            if (onPrePlay != null) onPrePlay(this);
            mScaleTransform = scaleParent ? transform.parent : transform;
            // A missing target only logs a warning; play still succeeds, and Update does nothing.
            if (!mScaleTransform)
            {
                LogMon.LogWarning("FXScale._Play() warning : Scaler (" + transform.GetHierarchyPath() + ") no parent to scale !!!", this);
            }
            else
            {
                mOriginScale = mScaleTransform.localScale;
            }
            if (onPostPlay != null) onPostPlay(this);
            return true;
        }

        protected override void _Stop()
        {
            if (mScaleTransform)
            {
                mScaleTransform.localScale = mOriginScale;
                mScaleTransform = null;
            }
        }
    }
}
