/*
 * Holds the reachability answer that a coroutine query writes for its caller.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    public class IsReachableResult
    {
        public bool isReachable;
    }
}
