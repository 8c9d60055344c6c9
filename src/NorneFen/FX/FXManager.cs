/*
 * Keeps the project's FX settings and plays effects for togglers that it controls. FX set types
 * form parent chains by name: each one has its own enable flag and a set of disabled FX type
 * names, and hierarchy checks walk up to the parent types. Static getters expose slot names, set
 * type names and FX type names as string lists. OnPostAwake registers this manager as controller
 * of each toggler in fxList and hides the toggler's children. Toggle(true) then looks up that
 * toggler's entry and either plays the entry's FXSet or clones the toggler at the placement its
 * FXPosition selects.
 */
using System.Collections.Generic;
using NorneFen;
using NorneFen.Util;
using UnityEngine;
using Action = System.Action;

namespace NorneFen.FX
{
    /// <summary>
    /// Toggle(bool, Toggler) near the end of the class is the method that togglers registered in
    /// OnPostAwake are routed to.
    /// </summary>
    public class FXManager : ManagerBase<FXManager>, IToggleController
    {
        /// <summary>
        /// One named node in the enable tree, with its parent given by parentTypeName. The node
        /// carries two independent switches: its own on/off flag, and a list of FX type names (such
        /// as "Sound") that are switched off for this node.
        /// </summary>
        [System.Serializable]
        public class FXSetType
        {
            public string fxSetTypeName = string.Empty;
            [FXSetType]
            public string parentTypeName;

            FXSetType mParentType;
            /// <summary>
            /// Resolves the parent lazily through the manager instance and caches it. The lookup
            /// runs again when the cached node's name no longer matches parentTypeName. When the
            /// name matches nothing, the result is null and the lookup repeats on every access.
            /// Without a manager instance the result is null.
            /// </summary>
            public FXSetType parentType
            {
                get
                {
                    if (!instance) return null;
                    if (mParentType == null || mParentType.fxSetTypeName != parentTypeName)
                        mParentType = instance.GetFXSetType(parentTypeName);
                    return mParentType;
                }
            }

            bool isDisabledSelf { get; set; }
            public bool isEnabledSelf
            {
                get { return !isDisabledSelf; }
                set { isDisabledSelf = !value; }
            }
            /// <summary>
            /// True only when this node and every ancestor are enabled. For example, if the parent
            /// "Combat" is disabled, a child "Hit" still reports isEnabledSelf true but
            /// isEnabledHierarchy false.
            /// </summary>
            public bool isEnabledHierarchy
            {
                get { return ReferenceEquals(parentType, null) ? !isDisabledSelf : parentType.isEnabledHierarchy && !isDisabledSelf; }
            }

            HashSet<string> mDisabledFxTypes = new HashSet<string>();

            /// <summary>
            /// Checks only the disabled-FX-type sets, not the isEnabledSelf flags. With
            /// includeHierarchy, the recursive call uses its default of true, so a name disabled on
            /// any ancestor disables it here as well.
            /// </summary>
            public bool IsEnabledFXType(string fxTypeName, bool includeHierarchy = true)
            {
                if (mDisabledFxTypes.Contains(fxTypeName)) return false;
                if (includeHierarchy && parentType != null) return parentType.IsEnabledFXType(fxTypeName);
                return true;
            }

            /// <summary>
            /// Does nothing when the FX type is already in the requested state; otherwise adds the
            /// name to the disabled set or removes it.
            /// </summary>
            public void ToggleFXType(string fxTypeName, bool enable)
            {
                var enableSelf = !mDisabledFxTypes.Contains(fxTypeName);
                if (enable == enableSelf) return;

                if (enable)
                    mDisabledFxTypes.Remove(fxTypeName);
                else
                    mDisabledFxTypes.Add(fxTypeName);
            }

            public void ClearToggleFxTypes()
            {
                mDisabledFxTypes.Clear();
            }
        }

        [SerializeField]
        Camera _fxCamera;
        /// <summary>
        /// Falls back to a tagged lookup only while the serialized camera is unset or destroyed and
        /// a tag is configured. A camera found this way is cached in _fxCamera, so the search runs
        /// again only if that camera goes away.
        /// </summary>
        public Camera fxCamera
        {
            get
            {
                if (!_fxCamera && !string.IsNullOrEmpty(fxCameraTag))
                {
                    var go = GameObject.FindGameObjectWithTag(fxCameraTag);
                    if (go) _fxCamera = go.GetComponent<Camera>();
                }
                return _fxCamera;
            }
        }

        [AdvancedList("", true)]
        public List<string> fxSlotNames = new List<string>();

        static List<string> mFxSetTypeNames = new List<string>();
        [AdvancedList("", true)]
        public List<FXSetType> fxSetTypes = new List<FXSetType>();
        public List<string> fxTypes = new List<string> { "Particles", "Sound", "GameObject" };

        public string fxCameraTag = string.Empty;

        public static List<string> GetFXSlots()
        {
            return instance ? instance.fxSlotNames : null;
        }

        /// <summary>
        /// Rebuilds one shared static list on every call. A list returned earlier is therefore
        /// cleared and refilled by the next call rather than left as a snapshot.
        /// </summary>
        public static List<string> GetFXSetTypeList()
        {
            if (!instance) return null;
            mFxSetTypeNames.Clear();
            for (var i = 0; i < instance.fxSetTypes.Count; ++i)
                mFxSetTypeNames.Add(instance.fxSetTypes[i].fxSetTypeName);
            return mFxSetTypeNames;
        }

        public static List<string> GetFXTypeList()
        {
            return instance ? instance.fxTypes : null;
        }

        public FXData[] fxList = new FXData[0];
        /// <summary>
        /// Filled in OnPostAwake and keyed by the template toggler, so Toggle can find the FXData
        /// entry for the toggler that fired.
        /// </summary>
        protected Dictionary<Toggler, FXData> mTogglerDict = new Dictionary<Toggler, FXData>();

        [System.Serializable]
        public class FXData
        {
            public Toggler toggler;
            public FXSet fxSet;
            public Vector3 fxOffset;
            public Transform parent;
            public FXPosition position;
            public Camera parentCamera;

            /// <summary>
            /// Attach and Position both return parent. FXCamera prefers parentCamera and then the
            /// manager's fxCamera. Any other value, and FXCamera with neither camera set, yields
            /// null.
            /// </summary>
            public Transform GetFxParent()
            {
                if (position == FXPosition.Attach) return parent;
                else if (position == FXPosition.Position) return parent;
                else if (position == FXPosition.FXCamera)
                {
                    if (parentCamera) return parentCamera.transform;
                    if (instance.fxCamera) return instance.fxCamera.transform;
                }
                return null;
            }

            /// <summary>
            /// Picks the parent the same way as GetFxParent, except that FXCamera with no camera
            /// available keeps the plain parent instead of null. Only the Position mode plays the
            /// set unattached. The offset is applied and the rotation is always identity.
            /// </summary>
            public FXSet PlayFXSet()
            {
                if (!fxSet) return null;
                var fxParent = parent;
                var fxAttach = true;
                if (position == FXPosition.Position) fxAttach = false;
                if (position == FXPosition.FXCamera)
                {
                    if (parentCamera) fxParent = parentCamera.transform;
                    else if (instance.fxCamera) fxParent = instance.fxCamera.transform;
                }
                return fxSet.PlayClone(fxParent, fxAttach, fxOffset, Quaternion.identity, null, null, null);
            }
        }

        /// <summary>
        /// Max has no branch in this file; it falls through to the null or failure paths in
        /// GetFxParent and Toggle.
        /// </summary>
        public enum FXPosition
        {
            Position = 0,
            Attach = 1,
            FXCamera = 2,

            Max
        }

        /// <summary>
        /// Turns each configured toggler into a hidden template: control is routed to this manager
        /// and its children are deactivated. Entries without a toggler are skipped and never get a
        /// dictionary entry.
        /// </summary>
        public override void OnPostAwake()
        {
            base.OnPostAwake();
            mTogglerDict.Clear();
            for (var i = 0; i < fxList.Length; ++i)
            {
                var fxData = fxList[i];
                if (fxData.toggler == null) continue;
                fxData.toggler.controller = this;
                fxData.toggler.defaultShow = false;
                fxData.toggler.toggleSelf = true;
                for (var childIndex = 0; childIndex < fxData.toggler.transform.childCount; ++childIndex)
                    fxData.toggler.transform.GetChild(childIndex).gameObject.SetActive(false);
                // Dictionary.Add throws if two entries share the same toggler.
                mTogglerDict.Add(fxData.toggler, fxData);
            }
        }

        protected virtual void OnDestroy()
        {
        }

        public FXSetType GetFXSetType(string fxSetTypeName)
        {
            for (var i = 0; i < fxSetTypes.Count; ++i)
                if (fxSetTypes[i].fxSetTypeName == fxSetTypeName)
                    return fxSetTypes[i];
            return null;
        }

        /// <summary>
        /// An unknown name returns false without logging, unlike the other lookups below. The
        /// default here checks only the node's own flag, whereas FXSetType.IsEnabledFXType defaults
        /// to the whole hierarchy.
        /// </summary>
        public bool IsEnabledFXSetType(string fxSetTypeName, bool includeHierarchy = false)
        {
            var fxType = GetFXSetType(fxSetTypeName);
            if (fxType == null) return false;
            return includeHierarchy ? fxType.isEnabledHierarchy : fxType.isEnabledSelf;
        }

        public void ToggleFXSetType(string fxSetTypeName, bool enable)
        {
            var fxType = GetFXSetType(fxSetTypeName);
            if (fxType == null)
            {
                LogMon.LogError("FXManager.ToggleFXSetType() error : can't find FXType (" + fxSetTypeName + ") !!!", this);
                return;
            }
            fxType.isEnabledSelf = enable;
        }

        /// <summary>
        /// Sets every set type's own flag except the named ones. For example,
        /// ToggleFXSetTypes(false, "UI") disables all types but "UI".
        /// </summary>
        public void ToggleFXSetTypes(bool enable, params string[] exceptionTypes)
        {
            var exceptions = new HashSet<string>(exceptionTypes);
            for (var i = 0; i < fxSetTypes.Count; ++i)
            {
                if (exceptions.Contains(fxSetTypes[i].fxSetTypeName)) continue;
                fxSetTypes[i].isEnabledSelf = enable;
            }
        }

        public bool IsEnabledFXType(string fxSetTypeName, string fxTypeName)
        {
            var fxType = GetFXSetType(fxSetTypeName);
            if (fxType == null)
            {
                LogMon.LogError("FXManager.IsEnabledFXType() error : can't find FXType (" + fxSetTypeName + ") !!!", this);
                return false;
            }
            return fxType.IsEnabledFXType(fxTypeName);
        }

        public void ToggleFXType(string fxSetTypeName, string fxTypeName, bool enable)
        {
            var fxType = GetFXSetType(fxSetTypeName);
            if (fxType == null)
            {
                LogMon.LogError("FXManager.ToggleFXType() error : can't find FXType (" + fxSetTypeName + ") !!!", this);
                return;
            }
            fxType.ToggleFXType(fxTypeName, enable);
        }

        /// <summary>
        /// Turning off does nothing here and returns true. Turning on returns false for a toggler
        /// this manager never registered. Otherwise it either plays the entry's FXSet or clones the
        /// template toggler.
        /// </summary>
        public bool Toggle(bool on, Toggler toggler)
        {
            if (on)
            {
                FXData fxData;
                if (!mTogglerDict.TryGetValue(toggler, out fxData))
                    return false;
                if (fxData.fxSet)
                    return fxData.PlayFXSet();

                var fxParent = fxData.parent;
                var instigator = toggler.instigator.GetTransform();
                Toggler clonedToggler = null;
                // Attach and Position both clone under the entry's parent and move the clone to
                // the instigator's position if there is one; only Attach also copies the parent's
                // layer.
                if (fxData.position == FXPosition.Attach)
                {
                    clonedToggler = Generic.Instantiate(toggler, fxParent, true);
                    clonedToggler.instigator = toggler.instigator;
                    clonedToggler.transform.SetLayer(fxParent.gameObject.layer);
                    if (instigator) clonedToggler.transform.position = instigator.position;
                }
                else if (fxData.position == FXPosition.Position)
                {
                    clonedToggler = Generic.Instantiate(toggler, fxParent, false);
                    clonedToggler.instigator = toggler.instigator;
                    if (instigator) clonedToggler.transform.position = instigator.position;
                }
                else if (fxData.position == FXPosition.FXCamera && fxCamera)
                {
                    // Converts placement between cameras. The clone is first placed at the
                    // instigator in world space, that point is projected to the screen with
                    // parentCamera, and it is then unprojected with fxCamera. The z from
                    // WorldToScreenPoint, which is the depth in parentCamera, becomes the distance
                    // in front of fxCamera, so the effect shows at the same screen spot while
                    // fxCamera renders it.
                    if (fxData.parentCamera)
                    {
                        clonedToggler = Generic.Instantiate(toggler, fxParent ? fxParent : fxCamera.transform, false);
                        clonedToggler.instigator = toggler.instigator;
                        Transform clonedTransform = clonedToggler.transform;
                        if (instigator) clonedToggler.transform.position = instigator.position;
                        var screenPosition = fxData.parentCamera.WorldToScreenPoint(clonedTransform.position);
                        var worldPosition = fxCamera.ScreenToWorldPoint(screenPosition);
                        clonedTransform.SetParent(fxCamera.transform);
                        clonedTransform.position = worldPosition;
                        // SetParent keeps the world pose, so the local rotation and scale are
                        // reset to the template's values after the move.
                        clonedTransform.localRotation = toggler.transform.localRotation;
                        clonedTransform.localScale = toggler.transform.localScale;
                        clonedToggler.transform.SetLayer(fxCamera.gameObject.layer);
                    }
                    else
                    {
                        clonedToggler = Generic.Instantiate(toggler, fxCamera.transform, false);
                        clonedToggler.instigator = toggler.instigator;
                        clonedToggler.transform.SetLayer(fxCamera.gameObject.layer);
                    }
                }
                // Reached when no branch cloned, for example FXCamera without a camera or a Max
                // position.
                if (!clonedToggler)
                {
                    LogMon.LogError("FXManager.Toggle() error : can't instantiate fx '" + fxData.toggler.name + "' !!!", null);
                    return false;
                }

                // The clone is not in mTogglerDict and gets no controller, so it is handled on its
                // own rather than through this manager.
                clonedToggler.controller = null;
                clonedToggler.destroyWhenOff = true;
                clonedToggler.destroyWhenNoChild = true;
                clonedToggler.defaultShow = true;
                clonedToggler.Toggle(true, false, false);
                // The template's children were deactivated in OnPostAwake, so the clone's children
                // are switched on here.
                for (int childIndex = 0; childIndex < clonedToggler.transform.childCount; ++childIndex)
                    clonedToggler.transform.GetChild(childIndex).gameObject.SetActive(true);
            }
            return true;
        }
    }
}
