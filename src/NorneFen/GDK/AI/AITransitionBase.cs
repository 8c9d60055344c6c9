/*
 * Base type for AI state transitions; AIStateBase accepts its subclasses as connections.
 */
using NorneFen.FSM;

namespace NorneFen.GDK.AI
{
    public class AITransitionBase : TransitionBase
    {
        public AITransitionBase()
        {
        }
    }
}
