using System;
using System.Collections.Generic;
using NorneFen;
using UnityEngine;

namespace NorneFen.FX
{
    /// <summary>
    /// The named places of a model where effects are played (a hand, the head, the feet...); the
    /// names come from FXManager.fxSlotNames.
    /// </summary>
    public class FXSlots : MonoBehaviour
    {
        [Serializable]
        public class Slot
        {
            [FXSlot]
            public string slotName = string.Empty;
            public Transform slotTransform;

            /// <summary>
            /// Rotation of the slot transform relative to the FXSlots transform, taken when the
            /// slot is looked up, so an effect can cancel the bone's own rotation.
            /// </summary>
            [NonSerialized]
            public Quaternion relativeRotation = Quaternion.identity;
        }

        [AdvancedList("", true)]
        public List<Slot> slots = new List<Slot>();

        /// <summary>
        /// The first slot of that name that has a transform, or null.
        /// </summary>
        public Slot GetSlot(string slotName)
        {
            if (string.IsNullOrEmpty(slotName))
                return null;

            for (var i = 0; i < slots.Count; ++i)
            {
                var slot = slots[i];
                if (slot == null || !slot.slotTransform || slot.slotName != slotName)
                    continue;

                slot.relativeRotation = Quaternion.Inverse(transform.rotation) * slot.slotTransform.rotation;
                return slot;
            }
            return null;
        }

        /// <summary>
        /// The transform of the slot of that name, or null; with logMissing a missing slot is
        /// reported.
        /// </summary>
        public Transform GetSlotTransform(string slotName, bool logMissing = false)
        {
            var slot = GetSlot(slotName);
            if (slot == null)
            {
                if (logMissing)
                    LogMon.LogWarning("FXSlots.GetSlotTransform() warning : can't find slot (" + slotName + ") in (" + name + ") !!!", this);
                return null;
            }
            return slot.slotTransform;
        }
    }
}
