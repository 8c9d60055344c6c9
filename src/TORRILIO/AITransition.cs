/*
 * Concrete transition with no logic of its own beyond AITransitionBase.
 */
using UnityEngine;

namespace TORRILIO
{
    using NorneFen.FSM;
    using NorneFen.GDK.AI;

    public class AITransition : AITransitionBase
    {
        public AITransition()
        {
        }
    }
}
