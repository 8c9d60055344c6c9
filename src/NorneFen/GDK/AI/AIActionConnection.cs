/*
 * Links a state to an action node, leaving from the state's bottom side and arriving at the
 * action's top side.
 */
using NorneFen.Nodes;

namespace NorneFen.GDK.AI
{
    public class AIActionConnection : AIConnectionBase
    {
        public AIActionConnection()
        {
        }
        public override NodeSide connectionStartSide
        {
            get { return NodeSide.Down; }
        }
        public override NodeSide connectionEndSide
        {
            get { return NodeSide.Up; }
        }
    }
}
