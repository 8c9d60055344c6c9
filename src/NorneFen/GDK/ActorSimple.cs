/*
 * Concrete actor type whose actions are ActionSimple values; it adds no members of its own.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    public class ActorSimple :  ActorEnum<ActionSimple>
    {
        public ActorSimple ()
        {
        }
    }
}
