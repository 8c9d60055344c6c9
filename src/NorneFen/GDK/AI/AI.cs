/*
 * Declares the AI state machine type, an FSM subclass that adds no members of its own.
 */
using UnityEngine;
using NorneFen.FSM;
namespace NorneFen.GDK.AI
{
    public class AI : FSM.FSM
    {
        public AI()
        {
        }
    }
}
