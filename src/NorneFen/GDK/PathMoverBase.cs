/*
 * Abstract mover for an actor. Subclasses supply speed, velocity, movement and path queries. This
 * class tracks the actor it serves, sizes a capsule collider to that actor, and republishes the
 * observable sceneRes value whenever the actor or the actor's scene changes. Setting actor
 * unsubscribes from the old actor's scene-change event, subscribes to the new one, and reports the
 * scene change at once. The coroutine-style queries wrap the synchronous ones and finish without
 * yielding.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace NorneFen.GDK
{
    public abstract class PathMoverBase : DataContainer
    {
        public abstract float moveSpeed { get; set; }
        public abstract bool directionalMove { get; set; }
        public abstract Vector3 velocity { get; set; }
        public abstract bool updateRotation { get; set; }
        
        public abstract bool MoveTo(Vector3 targetPosition, float speed);
        public abstract void Stop();
        public abstract bool IsReachable(Vector3 from, Vector3 to);
        public abstract void FindPath(Vector3 target, PathFindResult result);
        public abstract bool ValidatePosition(float radius);

        private ActorBase mActor;
        public ActorBase actor
        {
            get
            {
                return this.mActor;
            }
            
            set
            {
                // Keeps the previous actor so OnChangeActor can unsubscribe from it; nothing more
                // runs when CheckUpdateData returns false.
                ActorBase oldValue = this.mActor;

                if(this.CheckUpdateData(null,
                    ref this.mActor, value))
                {
                    // sceneRes is derived from the actor, so it is published after every actor
                    // change.
                    this.UpdateData("sceneRes", this.sceneRes);
                
                    this.OnChangeActor(oldValue);
                }
            }
        }

        public Collider collider;
        public float colliderScale = 1.1f;
        
        [DataObservable]
        public SceneRes sceneRes
        {
            get
            {
                // Null when there is no actor or the actor has no scene.
                return this.actor && this.actor.scene ?
                    this.actor.scene.sceneRes : null;
            }
        }

        public LayerMask visibleBlockLayers;

        private bool mHasStartPosition = false;
        public bool hasStartPosition
        {
            get { return this.mHasStartPosition; }
            set { this.mHasStartPosition = value; }
        }

        private Vector3 mStartPosition;
        public Vector3 startPosition
        {
            get { return this.mStartPosition; }
            // Assigning a start position also marks it as set; it is cleared only by setting
            // hasStartPosition to false.
            set
            {
                this.mStartPosition = value;
                this.mHasStartPosition = true;
            }
        }

        public virtual bool isReady
        {
            get
            {
                return this.isActiveAndEnabled;
            }
        }
        
        public virtual IEnumerator ProcessIsReachable(Vector3 from, Vector3 to, IsReachableResult result)
        {
            result.isReachable = this.IsReachable(from, to);

            yield break;
        }

        public virtual IEnumerator ProcessIsVisible(Vector3 target, float radius, IsVisibleResult result)
        {
            result.isVisible = this.IsVisible(target, radius);
            
            yield break;
        }

        public virtual IEnumerator ProcessFindPath(Vector3 target, PathFindResult result)
        {
            this.FindPath(target, result);
            
            yield break;
        }

        /// <summary>
        /// Shortcut that starts from the mover's current transform position.
        /// </summary>
        public bool IsReachable(Vector3 to)
        {
            return this.IsReachable(this.transform.position, to);
        }

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// If an override clears hasStartPosition before calling this, the move here is skipped.
        /// </summary>
        protected virtual void Start()
        {
            if(this.mHasStartPosition)
            {
                this.transform.position = this.startPosition;
            }
        }
        
        public void SetupCollider()
        {
            if(this.actor && this.collider)
            {
                CapsuleCollider capsuleCollider = this.collider as CapsuleCollider;
                // Scales the actor's dimensions by colliderScale (1.1 by default). For example, a
                // height of 2 gives a 2.2-tall capsule centred 1.1 up, with its base at the pivot.
                // Only capsule colliders are resized.
                float scaledHeight = this.actor.scaledHeight * this.colliderScale;
                float scaledRadius = this.actor.scaledRadius * this.colliderScale;

                if(capsuleCollider)
                {
                    capsuleCollider.center = Vector3.up * scaledHeight / 2;
                    capsuleCollider.radius = scaledRadius;
                    capsuleCollider.height = scaledHeight;
                }
            }
        }

        protected virtual void InstantiateFromCache()
        {
            if(!this.enabled)
            {
                this.enabled = true;
            }
        }
        
        protected virtual void OnReturnToCache()
        {
            // Clearing the actor goes through the setter, so the old actor's event subscription is
            // removed.
            if(this.actor)
            {
                this.actor = null;
            }
        }

        protected virtual void OnChangeActor(ActorBase oldActor)
        {
            // Captured before unsubscribing, so the scene-change call below can report the scene
            // being left.
            Scene oldScene = oldActor ? oldActor.scene : null;

            if(oldActor)
            {
                oldActor.onChangeScene.Remove(this._ChangedScene);
            }

            if(this.actor)
            {
                this.SetupCollider();
                
                this.actor.onChangeScene.Add(this._ChangedScene);
            }

            // Runs even when the new actor is null, so sceneRes is then republished as null.
            this._ChangedScene(this.actor, oldScene);
        }

        private void _ChangedScene(ISceneObject sceneObject, Scene oldScene)
        {
            this.OnChangeScene(sceneObject, oldScene);
        }

        protected virtual void OnChangeScene(ISceneObject sceneObject, Scene oldScene)
        {
            this.UpdateData("sceneRes", this.sceneRes);
        }

        public virtual bool IsVisible(Vector3 target, float radius)
        {
            // Requires actor to be set. Casts from the actor's mid-height toward the target, over
            // the full distance, against visibleBlockLayers only.
            Vector3 direction = target - this.actor.position;
            Ray ray = new Ray(this.actor.position + Vector3.up * this.actor.scaledHeight / 2, direction.normalized);
            RaycastHit info;
            bool hit = Physics.Raycast(ray, out info, direction.magnitude, this.visibleBlockLayers);

            if(!hit)
            {
                return true;
            }

            Vector3 point = info.point;
            
            // The hit is compared at the target's height. For example, with radius 1, a blocker
            // hit 0.5 in front of the target still counts as visible.
            point.y = target.y;

            float distance = Vector3.Distance(target, point);

            if(distance <= radius)
            {
                return true;
            }

            return false;
        }

        public virtual bool Warp(Vector3 target)
        {
            // Moves the transform directly and always reports success.
            this.transform.position = target;

            return true;
        }
    }
}
