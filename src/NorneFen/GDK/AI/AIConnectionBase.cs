/*
 * Common base for AI graph connections; it adds nothing to ConnectionContainer.
 */
using NorneFen.FSM;
using NorneFen.Nodes;
namespace NorneFen.GDK.AI
{
    public class AIConnectionBase : ConnectionContainer
    {
        public AIConnectionBase()
        {
        }
    }
}
