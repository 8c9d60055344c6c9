/*
 * Path finder backed by Unity's NavMesh that reuses one NavMeshPath for both test runs and
 * reachability checks. A pair is reachable only when the path is complete. A position is walkable
 * when a NavMesh point within 1 unit has the same x and z. Height comes from the base physics
 * raycast, and only when the nearest NavMesh point lies straight above or below the position. The
 * most recent path from TestPathFind or IsReachable is drawn as blue lines while the object is
 * selected.
 */
using UnityEngine;
using UnityEngine.AI;

namespace NorneFen.GDK
{
    public class PathFinderNavMesh : PathFinderBase
    {
        public float heightSampleRadius = 50;

        private NavMeshPath mTestPath = null;

        /// <summary>
        /// Computes a path from testPoint to accessPoint and logs either success or failure,
        /// together with the path status.
        /// </summary>
        public override void TestPathFind()
        {
            if(!this.testPoint)
            {
                return;
            }

            if(this.mTestPath == null)
            {
                this.mTestPath = new NavMeshPath();
            }
            
            if(NavMesh.CalculatePath(this.testPoint.position, 
                this.accessPoint.position, NavMesh.AllAreas, this.mTestPath))
            {
                Debug.Log("<color=#007700>CalculatePath Success (" + this.mTestPath.status + ") !!!</color>");
            }
            else
            {
                Debug.Log("<color=#ff0000>CalculatePath Fail " + this.mTestPath.status + ") !!!</color>");
            }
        }

        protected override void Awake()
        {
            base.Awake();

            this.mTestPath = new NavMeshPath();
        }

        protected override void OnDrawGizmosSelected()
        {
            base.OnDrawGizmosSelected();

            if(this.mTestPath != null)
            {
                // At most 100 corners fit in the shared buffer.
                int cornerCount = this.mTestPath.GetCornersNonAlloc(this.mPathCorners);

                if(this.mTestPath != null && cornerCount > 0)
                {
                    Gizmos.color = Color.blue;

                    // Draws cornerCount - 1 segments between consecutive corners, so a single
                    // corner draws nothing.
                    for(int i = 0; i < cornerCount - 1; ++i)
                    {
                        Gizmos.DrawLine(this.mPathCorners[i], this.mPathCorners[i + 1]);
                    }
                }
            }
        }

        public override bool IsWalkable(Vector3 position)
        {
            if(!base.IsWalkable(position))
            {
                return false;
            }

            NavMeshHit hit;

            // Searches within 1 unit, across all areas.
            if(!NavMesh.SamplePosition(position, out hit, 1, NavMesh.AllAreas))
            {
                return false;
            }

            // Copies the sampled height into the position so that only x and z differ. A point
            // straight above or below the mesh then counts as walkable, but one offset sideways
            // does not; Unity's vector equality allows a tiny tolerance.
            position.y = hit.position.y;

            return hit.position == position;
        }

        public override bool IsReachable(Vector3 from, Vector3 to)
        {
            if(this.mTestPath == null)
            {
                this.mTestPath = new NavMeshPath();
            }

            // A partial or invalid path counts as unreachable, even when CalculatePath itself
            // returns true.
            if(!NavMesh.CalculatePath(from, to, NavMesh.AllAreas, this.mTestPath) || 
                this.mTestPath.status != NavMeshPathStatus.PathComplete)
            {
                return false;
            }

			return true;
        }

        public override bool ValidatePosition(ref Vector3 position, float radius)
        {
            NavMeshHit hit;

            // Snaps the position to the nearest NavMesh point within radius; on failure the
            // position is left unchanged.
            if(!NavMesh.SamplePosition(position, out hit, radius, NavMesh.AllAreas))
            {
                return false;
            }

            position = hit.position;

            return true;
        }

		public override Vector3 GetNearestWalkable(Vector3 from, Vector3 to)
		{
			NavMeshHit hit;
			
			// NavMesh.Raycast returns true when the straight line is blocked. The hit point, where
			// the line leaves the walkable mesh, is then returned; otherwise the target itself is
			// returned.
			if(!NavMesh.Raycast(from, to, out hit, NavMesh.AllAreas))
			{
				return to;
			}
			
			return hit.position;
		}

        public override bool GetHeight(Vector3 position, out float height)
        {
            height = position.y;

            NavMeshHit info;
            
            // heightSampleRadius (50 by default) bounds the search for a NavMesh point.
            if(!NavMesh.SamplePosition(position, out info, 
                this.heightSampleRadius, NavMesh.AllAreas))
            {
                return false;
            }
            
            // The nearest NavMesh point must share x and z exactly; otherwise the height stays at
            // the input y and false is returned.
            if(position.x != info.position.x || position.z != info.position.z)
            {
                return false;
            }
            
            // With a NavMesh point directly above or below, the height comes from the base physics
            // raycast, not from the NavMesh.
            return base.GetHeight(position, out height);
        }
    }
}
