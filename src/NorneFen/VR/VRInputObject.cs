/*
 * Makes an object respond to VR pointer hover and selection. The isHover and isSelected setters
 * act only on a real change: they play the hover effects chosen by the bit mask, call optional
 * named methods on a data object, and publish the new state through UpdateData. When a
 * VRInputManager exists, selection is also added to or removed from its selected set. Awake must
 * run first, because it stores the resting scale, builds the effect list and resolves the named
 * methods.
 */
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;

namespace NorneFen.VR
{
    public class VRInputObject : DataContainer
    {
        /// <summary>
        /// Bit positions in hoverMask follow declaration order: Scale is bit 0, Toggle 1, Tooltip
        /// 2, Custom 3.
        /// </summary>
        public enum HoverEffect
        {
            Scale,
            Toggle,
            Tooltip,
            Custom,
        }

        public bool ignoreHit = false;

        /// <summary>
        /// A code change to this mask takes effect only after RefreshMask, which AddHoverEffect and
        /// RemoveHoverEffect call.
        /// </summary>
        [EnumMask(typeof(HoverEffect))]
        public int hoverMask;
        /// <summary>
        /// Rebuilt from hoverMask by RefreshMask; OnHover and OnUnhover iterate this list, not the
        /// mask.
        /// </summary>
        protected List<HoverEffect> mHoverEffects = new List<HoverEffect>();
        public GameObject hoverToggleObject;
        public GameObject unhoverToggleObject;

        /// <summary>
        /// Hover tween scale.
        /// </summary>
        public float hoverTweenScale = 1.2f;
        /// <summary>
        /// Hover tween duration.
        /// </summary>
        public float hoverTweenDuration = 0.5f;
        /// <summary>
        /// Hover tween type.
        /// </summary>
        public Tweener.EaseType hoverTweenScaleType = Tweener.EaseType.easeOutBounce;
        /// <summary>
        /// Unhover tween type.
        /// </summary>
        public Tweener.EaseType unhoverTweenScaleType = Tweener.EaseType.easeOutBounce;

        /// <summary>
        /// The hover tooltip key.
        /// </summary>
        public string hoverTooltipKey;

        [DataContainer]
        public DataContainer dataContainer;
        [DataContainerItem]
        public string dataName;
        [DataFunctionName]
        public string hoverFunction;
        [DataFunctionName]
        public string unhoverFunction;
        [DataFunctionName]
        public string selectionFunction;
        [DataFunctionName]
        public string deselectionFunction;

        /// <summary>
        /// Resolved by SetupFunctions from the names above; a null entry means that event calls
        /// nothing.
        /// </summary>
        private MethodInfo mHoverMethod;
        private MethodInfo mUnhoverMethod;
        private MethodInfo mSelectionMethod;
        private MethodInfo mDeselectionMethod;
        private object mMethodObject;

        private bool mIsHover;
        [DataObservable]
        public bool isHover
        {
            set
            {
                // Setting the same value again returns here, so effects and callbacks fire once
                // per transition.
                if (mIsHover == value) return;
                mIsHover = value;

                // The field changes even when the component is disabled, because only the On*
                // hooks check enabled, so the stored state can differ from what is shown.
                if (isHover)
                    OnHover();
                else
                    OnUnhover();

                this.UpdateData("isHover", isHover);
            }
            get { return mIsHover; }
        }

        private bool mIsSelected;
        [DataObservable]
        public bool isSelected
        {
            set
            {
                if (mIsSelected == value) return;
                mIsSelected = value;

                // Without a VRInputManager instance the flag and published data still change, but
                // nothing is registered and no selection callback runs.
                if (ManagerBase<VRInputManager>.instance)
                {
                    if (isSelected)
                    {
                        ManagerBase<VRInputManager>.instance.AddSelectedObject(this);
                        OnSelected();
                    }
                    else
                    {
                        ManagerBase<VRInputManager>.instance.RemoveSelectedObject(this);
                        OnDeselected();
                    }
                }

                this.UpdateData("isSelected", isSelected);
            }
            get { return mIsSelected; }
        }

        private Vector3 mOriginScale;

        /// <summary>
        /// Multiple Selection Object set true.
        /// </summary>
        public bool multipleSelectionObject;
        /// <summary>
        /// When an AllClear event arrives, it will be deselected.
        /// If multipleSelectionObject is true, this variable is ignored.
        /// Set allClearObject false if you don't want to be cleared in AllClear events.
        /// </summary>
        public bool allClearObject = true;
        /// <summary>
        /// When an object is hovered, the object defined in the Toggle hover effect is automatically enabled or disabled.
        /// </summary>
        public bool autoToggleObject = true;

        protected virtual void Awake()
        {
            // Captured once so hover scaling always targets a multiple of the resting scale
            // instead of compounding on a partly tweened scale.
            mOriginScale = transform.localScale;

            RefreshMask();
            SetupFunctions();

            // Hides the hover-only object so the object starts in the unhovered look;
            // unhoverToggleObject is left as authored.
            if (hoverToggleObject)
                hoverToggleObject.SetActive(false);
        }

        protected virtual void OnDestroy()
        {
            // Clears the backing fields directly, bypassing the setters, so no unhover effects,
            // data functions or manager calls run; observers still receive false for both flags.
            if (mIsHover)
                mIsHover = false;
            if (mIsSelected)
                mIsSelected = false;

            this.UpdateData("isHover", false);
            this.UpdateData("isSelected", false);
        }

        public void SetupFunctions()
        {
            // Each call writes mMethodObject, so only the last call's value remains;
            // InvokeDataFunction looks the target up again before every invoke.
            CallDataFunction.SetupFunction(dataContainer, dataName, hoverFunction, out mHoverMethod, out mMethodObject);
            CallDataFunction.SetupFunction(dataContainer, dataName, unhoverFunction, out mUnhoverMethod, out mMethodObject);
            CallDataFunction.SetupFunction(dataContainer, dataName, selectionFunction, out mSelectionMethod, out mMethodObject);
            CallDataFunction.SetupFunction(dataContainer, dataName, deselectionFunction, out mDeselectionMethod, out mMethodObject);
        }

        public void AddHoverEffect(HoverEffect hoverEffect)
        {
            // The list mirrors the mask, so an effect already present already has its bit set.
            if (mHoverEffects.Exists(x => x == hoverEffect))
                return;

            hoverMask |= 1 << (int)hoverEffect;
            RefreshMask();
        }

        public void RemoveHoverEffect(HoverEffect hoverEffect)
        {
            if (!mHoverEffects.Exists(x => x == hoverEffect))
                return;

            // XOR clears the bit only because the check above found the effect, so its bit is set;
            // e.g. mask 0b0011 minus Toggle gives 0b0001.
            hoverMask ^= 1 << (int)hoverEffect;
            RefreshMask();
        }

        protected void RefreshMask()
        {
            var values = System.Enum.GetValues(typeof(HoverEffect)) as int[];

            mHoverEffects.Clear();
            // Bit i selects the i-th declared value; e.g. hoverMask 5 (binary 101) yields Scale,
            // then Tooltip.
            for (int i = 0; i < values.Length; i++)
            {
                if ((hoverMask & (1 << i)) != 0)
                    mHoverEffects.Add((HoverEffect)values[i]);
            }
        }

        private void InvokeDataFunction(MethodInfo method)
        {
            if (method == null)
                return;

            // With a dataName, the target is the item of that name looked up under dataContainer
            // through the DataManager instance; otherwise the container itself is the target.
            if (!string.IsNullOrEmpty(dataName))
            {
                IDataContainer parent = dataContainer;
                DataManager.DataItem item;
                mMethodObject = ManagerBase<DataManager>.instance.GetDataValue(ref parent, dataName, out item);
            }
            else
                mMethodObject = dataContainer;

            // Methods are invoked with no arguments, so the named functions must take none.
            if (mMethodObject != null)
                method.Invoke(mMethodObject, null);
        }

        protected virtual void OnSelected()
        {
            if (!enabled)
                return;

            InvokeDataFunction(mSelectionMethod);
        }

        protected virtual void OnDeselected()
        {
            if (!enabled)
                return;

            InvokeDataFunction(mDeselectionMethod);
        }

        protected virtual void OnHover()
        {
            if (!enabled)
                return;

            // Effects run in bit order, then the data function is called.
            foreach (HoverEffect effect in mHoverEffects)
                Hover(effect);

            InvokeDataFunction(mHoverMethod);
        }

        protected virtual void OnUnhover()
        {
            if (!enabled)
                return;

            foreach (HoverEffect effect in mHoverEffects)
                Unhover(effect);

            InvokeDataFunction(mUnhoverMethod);
        }

        protected virtual void Hover(HoverEffect hoverEffect)
        {
            switch (hoverEffect)
            {
                case HoverEffect.Scale:
                    HoverScale();
                    break;
                case HoverEffect.Toggle:
                    HoverToggle();
                    break;
                case HoverEffect.Tooltip:
                    HoverTooltip();
                    break;
                case HoverEffect.Custom:
                    HoverCustom();
                    break;
            }
        }

        protected virtual void Unhover(HoverEffect hoverEffect)
        {
            switch (hoverEffect)
            {
                case HoverEffect.Scale:
                    UnhoverScale();
                    break;
                case HoverEffect.Toggle:
                    UnhoverToggle();
                    break;
                case HoverEffect.Tooltip:
                    UnhoverTooltip();
                    break;
                case HoverEffect.Custom:
                    UnhoverCustom();
                    break;
            }
        }

        protected virtual void HoverScale()
        {
            // The target is the resting scale times hoverTweenScale; a resting scale of (1, 1, 1)
            // with 1.2 tweens to (1.2, 1.2, 1.2) over hoverTweenDuration.
            var option = Tweener.Hash(Tweener.HashKey.scale, mOriginScale * hoverTweenScale,
                Tweener.HashKey.time, hoverTweenDuration,
                Tweener.HashKey.easeType, hoverTweenScaleType);

            Tweener.ScaleTo(gameObject, option);
        }

        protected virtual void UnhoverScale()
        {
            // Returns to the scale stored in Awake, reusing hoverTweenDuration but with the
            // unhover ease.
            var option = Tweener.Hash(Tweener.HashKey.scale, mOriginScale,
                Tweener.HashKey.time, hoverTweenDuration,
                Tweener.HashKey.easeType, unhoverTweenScaleType);

            Tweener.ScaleTo(gameObject, option);
        }

        protected virtual void HoverToggle()
        {
            // Swaps which of the two objects is visible; either may be unassigned.
            if (hoverToggleObject)
                hoverToggleObject.SetActive(true);
            if (unhoverToggleObject)
                unhoverToggleObject.SetActive(false);
        }

        protected virtual void UnhoverToggle()
        {
            if (hoverToggleObject)
                hoverToggleObject.SetActive(false);
            if (unhoverToggleObject)
                unhoverToggleObject.SetActive(true);
        }

        protected virtual void HoverTooltip()
        {
            if (string.IsNullOrEmpty(hoverTooltipKey))
                return;
        }

        protected virtual void UnhoverTooltip()
        {
            if (string.IsNullOrEmpty(hoverTooltipKey))
                return;
        }

        /// <summary>
        /// Empty hook for subclasses to supply the Custom effect.
        /// </summary>
        protected virtual void HoverCustom()
        {

        }

        protected virtual void UnhoverCustom()
        {

        }
    }
}
