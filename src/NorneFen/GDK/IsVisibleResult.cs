/*
 * Holds the visibility answer that a coroutine query writes for its caller.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    public class IsVisibleResult
    {
        public bool isVisible;
    }
}
