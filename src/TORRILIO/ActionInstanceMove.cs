/*
 * Pooled move-action instance adding a directional mode; Reset clears both added fields along with
 * the base state.
 */
using UnityEngine;

namespace TORRILIO
{
    public class ActionInstanceMove : NorneFen.GDK.ActionInstanceBase
    {
        public bool             isDirection;
        public Vector3          direction;

        public override void Reset()
        {
            base.Reset();
            isDirection                     = false;
            direction                       = Vector3.zero;
        }
    }
}
