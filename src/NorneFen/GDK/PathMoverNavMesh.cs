/*
 * NavMeshAgent-backed mover: speed, rotation and velocity map onto the agent, and directionalMove
 * is the inverse of the agent's autoBraking. The agent is disabled in Awake and in OnDisable.
 * MoveTo, Warp, IsVisible and IsReachable return false while the agent is disabled, so isReady
 * also requires an enabled agent. Start copies the actor's scaled size to the agent and applies
 * any pending start position, as InstantiateFromCache does as well. Frame counters record when the
 * component was enabled and when it went to or came from the cache.
 */
using System;

using UnityEngine;
using UnityEngine.AI;

namespace NorneFen.GDK
{
    public class PathMoverNavMesh : PathMoverBase
    {
        public NavMeshAgent agent;
        
        private bool mStarted = false;
        
        private int mEnabledFrame = 0;
        
        private int mToCacheFrame = 0;
        
        private int mFromCacheFrame = 0;
        
        private NavMeshPath mPath = null;
        
        [EditorButton("RandomPosition")]
        public bool randomPosition;
        
        private Vector3 mRandomPosition;
        
        [EditorButton("SetStartPosition")]
        public bool setStartPosition;

        private Vector3[] mCorners = new Vector3[100];
        
        public override bool isReady
        {
            get { return base.isReady && this.agent && this.agent.enabled; }
        }
        
        public override float moveSpeed
        {
            get
            {
                return this.agent.speed;
            }
            
            set
            {
                this.agent.speed = value;
            }
        }
        
        public override bool directionalMove
        {
            get
            {
                return !this.agent.autoBraking;
            }
            
            set
            {
                // Directional movement turns off auto braking and drops the current path, so
                // motion comes from velocity instead of a destination.
                this.agent.autoBraking = !value;
                
                if(value)
                {
                    this.agent.ResetPath();
                }
            }
        }
        
        public override Vector3 velocity
        {
            get
            {
                return this.agent.velocity;
            }

            set
            {
                // Setting a velocity also switches directionalMove on, without dropping the path.
                this.agent.autoBraking = false;

                this.agent.velocity = value;
            }
        }
        
        public override bool updateRotation
        {
            get
            {
                return this.agent.updateRotation;
            }

            set
            {
                this.agent.updateRotation = value;
            }
        }
        
        public void RandomPosition()
        {
            // Picks a random horizontal offset of up to 5 units at the current height; it is shown
            // as a red gizmo.
            this.mRandomPosition = this.transform.position + UnityEngine.Random.insideUnitSphere * 5;
            this.mRandomPosition.y = this.transform.position.y;
            this.transform.position = this.mRandomPosition;
        }

        public void SetStartPosition()
        {
            this.transform.position = this.startPosition;
        }

        protected override void Awake()
        {
            this.mStarted = false;

            this.agent.enabled = false;
            
            base.Awake();
        }

        protected override void Start()
        {
            this.mStarted = true;

            // actor must be assigned before Start runs, because its size is read here.
            this.agent.height = this.actor.scaledHeight;
            this.agent.radius = this.actor.scaledRadius;
            
            if(this.hasStartPosition)
            {
                // Warp does nothing while the agent is disabled, so the transform is then set
                // directly.
                if(!this.Warp(this.startPosition))
                {
                    this.SetStartPosition();
                }

                // Clearing the flag makes base.Start skip moving the transform a second time.
                this.hasStartPosition = false;
            }

            base.Start();
        }
        
        protected override void InstantiateFromCache()
        {
            base.InstantiateFromCache();
            
            // Frame on which this mover came back from the cache.
            this.mFromCacheFrame = Time.frameCount;

            if(this.hasStartPosition)
            {
                if(!this.Warp(this.startPosition))
                {
                    this.SetStartPosition();
                }

                // The pending start position is used once, whether Warp or the direct move placed
                // it.
                this.hasStartPosition = false;
            }
        }

        protected override void OnReturnToCache()
        {
            base.OnReturnToCache();
            
            // Frame on which this mover was returned to the cache.
            this.mToCacheFrame = Time.frameCount;
        }

        protected virtual void OnEnable()
        {
            // Frame on which the component was last enabled.
            this.mEnabledFrame = Time.frameCount;
        }

        protected virtual void OnDisable()
        {
            // The Unity null check skips an agent that is unassigned or destroyed.
            if(this.agent) { this.agent.enabled = false; }
        }

        protected virtual void OnDrawGizmosSelected()
        {
            Color oldGizmosColor = Gizmos.color;
            
            Gizmos.color = Color.red;
            
            Gizmos.DrawWireSphere(this.mRandomPosition, 1);
            
            // Draws startPosition even when none is set, at its default zero vector.
            Gizmos.DrawWireSphere(this.startPosition, 1);
            
            Gizmos.color = oldGizmosColor;
        }
        
        public override bool MoveTo(Vector3 targetPosition, float speed)
        {
            if(!this.agent.enabled)
            {
                return false;
            }
            
            if(this.actor && this.actor.debug)
            {
                LogMon.Log("PathMoverNavMesh.MoveTo() : source(" + this.actor.position + ") -> target(" + targetPosition + ") / speed(" + speed + ")");
            }
            
            // Sets the speed, turns auto braking back on (ending directional mode) and sets the
            // destination. It returns true once the request is issued, not when a path is found.
            this.agent.speed = speed;
            this.agent.autoBraking = true;
            this.agent.destination = targetPosition;
            
            return true;
        }

        public override void Stop()
        {
            if(!this.enabled)
            {
                return;
            }

            if(this.actor && this.actor.debug)
            {
                LogMon.Log("PathMoverNavMesh.Stop() : position(" + this.actor.position + ")");
            }

            // Stops by clearing the path and zeroing the velocity.
            this.agent.ResetPath();
            this.agent.velocity = Vector3.zero;
        }

        public override bool Warp(Vector3 target)
        {
            if(!this.agent.enabled)
            {
                return false;
            }

            // Returns the agent's own Warp result.
            return this.agent.Warp(target);
        }
        
        public override bool IsVisible(Vector3 target, float radius)
        {
            if(!this.agent.enabled)
            {
                return false;
            }
            
            NavMeshHit navMeshHit;
            // Raycasts along the NavMesh from the agent's position; true means the line to the
            // target is blocked, and navMeshHit holds the blocking point.
            bool result = this.agent.Raycast(target, out navMeshHit);
            
            if(!result)
            {
                return true;
            }
            
            Vector3 point = navMeshHit.position;
            
            // Compared at the target's height, so a blocker within radius of the target still
            // counts as visible.
            point.y = target.y;

            float distance = Vector3.Distance(target, point);
            
            if(distance <= radius)
            {
                return true;
            }
            
            return false;
        }
        
        public override bool IsReachable(Vector3 from, Vector3 to)
        {
            if(!this.agent.enabled)
            {
                return false;
            }
            
            if(this.mPath == null)
            {
                this.mPath = new NavMeshPath();
            }
            
            if(!NavMesh.CalculatePath(from, to, NavMesh.AllAreas, this.mPath))
            {
                return false;
            }

            // A partial path counts as unreachable.
            return this.mPath.status == NavMeshPathStatus.PathComplete;
        }

        public override bool ValidatePosition(float radius)
        {
            NavMeshHit hit;

            // Snaps to the nearest NavMesh point within radius. It moves through actor.position
            // when there is an actor, and otherwise moves the transform directly.
            if(!NavMesh.SamplePosition(this.transform.position, out hit, radius, NavMesh.AllAreas))
            {
                return false;
            }

            if(this.actor)
            {
                this.actor.position = hit.position;
            }
            else
            {
                this.transform.position = hit.position;
            }

            return true;
        }

        public override void FindPath(Vector3 target, PathFindResult result)
        {
            result.Reset();

            // Allocates a fresh path on every call, unlike IsReachable, which reuses mPath.
            NavMeshPath path = new NavMeshPath();

            if(NavMesh.CalculatePath(this.transform.position, target, NavMesh.AllAreas, path) && 
                path.status == NavMeshPathStatus.PathComplete)
            {
                // Up to 100 corners are read into mCorners.
                int cornerCount = path.GetCornersNonAlloc(this.mCorners);
                
                result.isReachable = true;

                for(int i = 0; i < cornerCount - 1; ++i)
                {
                    // Distance is the sum of the segment lengths; for example, corners (0,0,0),
                    // (3,0,0) and (3,0,4) give 3 + 4 = 7.
                    result.distance += Vector3.Distance(this.mCorners[i], this.mCorners[i + 1]);
                }

                // Cost equals distance here, with no area costs applied. On failure the result
                // stays as reset: unreachable, with zero distance.
                result.cost = result.distance;
            }
        }
    }
}
