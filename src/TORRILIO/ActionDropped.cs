/*
 * Records when an item lands by setting its droppedTime to the current time at start, then keeps
 * running each frame until a stop is requested.
 */
namespace TORRILIO
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    /*
     * @brief Dropped
     */
    public class ActionDropped : Action
    {
        // ################################################
        // # Trigger / Operator
        // ################################################
        public override ActionType          actionType
        {
            get
            {
                return ActionType.Dropped;
            }
        }

        // ################################################
        // # Sequence
        // ################################################
        protected override IEnumerator ProcessExecute(NorneFen.GDK.ActionInstanceBase actionInstance)
        {
            // The item is used without a null check, so the source must carry an Item.
            var item                        = actionInstance.source.item as Item;

            item.droppedTime                = Time.time;

            while (!actionInstance.requestStop)
            {
                yield return null;
            }
        }
    }
}
