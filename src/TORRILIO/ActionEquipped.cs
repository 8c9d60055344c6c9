/*
 * Keeps an equipped state running with no effect, yielding each frame until a stop is requested.
 */
namespace TORRILIO
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    /*
     * @brief Equipped
     */
    public class ActionEquipped : Action
    {
        public override ActionType          actionType
        {
            get
            {
                return ActionType.Equipped;
            }
        }

        protected override IEnumerator ProcessExecute(NorneFen.GDK.ActionInstanceBase actionInstance)
        {
            while (!actionInstance.requestStop)
            {
                yield return null;
            }
        }
    }
}
