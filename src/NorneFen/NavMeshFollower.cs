/*
 * Steers a NavMeshAgent toward a target transform each frame and stops it on arrival. Editor
 * buttons jump the follower to a random nearby spot and clone it there.
 */
using UnityEngine;
using UnityEngine.AI;

namespace NorneFen
{
    public class NavMeshFollower : MonoBehaviour
    {
        public NavMeshAgent agent;
        
        public Transform target;

        [EditorButton("RandomPosition", "", "", false, 0f, true, true)]
        public bool randomPosition;
        
        [EditorButton("MakeClone", "", "", false, 0f, true, true)]
        public bool makeClone;

        private Vector3 mRandomPosition;

        public void RandomPosition()
        {
            // Picks a point inside a 5-unit sphere and then flattens it to the current height, so
            // the jump is horizontal and at most 5 units.
            mRandomPosition = transform.position + Random.insideUnitSphere * 5f;
            mRandomPosition.y = transform.position.y;
            transform.position = mRandomPosition;
        }
        
        public void MakeClone()
        {
            var cloneNavMeshFollower = NorneFen.Util.Generic.Instantiate(this);
            // Places the clone at the last random position; before RandomPosition has run, that is
            // Vector3.zero.
            cloneNavMeshFollower.transform.position = mRandomPosition;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            var originColor = Gizmos.color;
            
            Gizmos.color = Color.red;
            // Draws the last random position as a red 1-unit wire sphere, then restores the
            // previous gizmo color.
            Gizmos.DrawWireSphere(mRandomPosition, 1f);
            
            Gizmos.color = originColor;
        }

        protected virtual void Update()
        {
            // With no target the agent is left as it is.
            if (!target)
                return;
            
            // Unity's Vector3 == allows a tiny tolerance, so the destination is reset only when
            // the target has really moved.
            if (agent.destination != target.position)
            {
                agent.destination = target.position;
                agent.Resume();
            }
            else if (!agent.pathPending && agent.remainingDistance <= agent.stoppingDistance)
            {
                agent.Stop();
            }
        }
    }
}
