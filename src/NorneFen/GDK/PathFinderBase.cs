/*
 * Base path finder whose queries report success by default: every position is walkable, every pair
 * is reachable, and the target itself is the nearest walkable point. Subclasses override these
 * with a navigation backend. A position is accessible when it can reach the optional access point.
 * Height comes from a downward physics raycast. The shared corner buffer holds up to 100 path
 * points and is used by PathFinderNavMesh for gizmo drawing.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace NorneFen.GDK
{
    public class PathFinderBase : MonoBehaviour
    {
        public Transform accessPoint;
        public Transform testPoint;
        [EditorButton("TestPathFind")]
        public bool testPathFind;
        public float rayHeightOffset = 5;

        protected Vector3[] mPathCorners = new Vector3[100];

        public virtual void TestPathFind()
        {
        }

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnDrawGizmosSelected()
        {
        }

        public virtual bool IsWalkable(Vector3 position)
        {
            return true;
        }

        public virtual bool IsReachable(Vector3 from, Vector3 to)
        {
            return true;
        }

		public virtual Vector3 GetNearestWalkable(Vector3 from, Vector3 to)
		{
			return to;
		}

        /// <summary>
        /// Sets the result and ends without yielding, so a caller running it as a coroutine has the
        /// answer after the first step.
        /// </summary>
        public virtual IEnumerator ProcessIsReachable(Vector3 from, Vector3 to, IsReachableResult result)
        {
            result.isReachable = this.IsReachable(from, to);
            
			yield break;
        }

        public virtual bool ValidatePosition(ref Vector3 position, float radius)
        {
            return true;
        }

        public virtual bool IsAccessible(Vector3 position)
        {
            // With no access point assigned, every position counts as accessible.
            if(!this.accessPoint)
            {
                return true;
            }

            return this.IsReachable(position, this.accessPoint.position);
        }

        public virtual bool GetHeight(Vector3 position, out float height)
        {
            // Starts the ray rayHeightOffset above the position (5 by default), so ground slightly
            // above the point is still hit.
            Ray ray = new Ray(position + Vector3.up * this.rayHeightOffset, Vector3.down);
            RaycastHit info;
            
            if(Physics.Raycast(ray, out info, 100000f))
            {
                height = info.point.y;

                return true;
            }

            // On a miss, the height falls back to the input y and false is returned.
            height = position.y;

            return false;
        }
    }
}
