/*
 * Inherits all attack-state behaviour from AIStateAttack without changes.
 */
using UnityEngine;

namespace TORRILIO
{
    using NorneFen;
    using NorneFen.GDK.AI;
	using NorneFen.FSM;

    public class AIStatePK : AIStateAttack
    {      
        public AIStatePK()
        {
        }
    }
}
