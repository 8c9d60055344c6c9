/*
 * Supplies an empty per-instance update hook that subclasses can override for an AIInstance.
 */
using UnityEngine;

using NorneFen;
using NorneFen.GDK;
using NorneFen.GDK.AI;

namespace TORRILIO
{
    public class AI : NorneFen.GDK.AI.AI
    {
        public virtual void UpdateInstance(AIInstance instance)
        {
        }
    }
}
