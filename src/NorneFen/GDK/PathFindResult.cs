/*
 * Collects the outcome of one path search: reachability, a partial flag, length and cost.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    public class PathFindResult
    {
        public bool isPartial;
        public bool isReachable;
        public float distance;
        public float cost;
        
        /// <summary>
        /// Clears everything except isPartial, which keeps its earlier value.
        /// </summary>
        public void Reset()
        {
            this.isReachable = false;
            this.distance = 0;
            this.cost = 0;
        }
    }
}
