/*
 * Adds a stuck watchdog to the NorneFen NavMesh path mover. While enabled, a coroutine checks
 * every checkStuckDelay seconds whether the agent is on the NavMesh and, if not, warps it to the
 * scene's access point.
 */
using System.Collections;
using NorneFen;
using UnityEngine;
using UnityEngine.AI;

namespace TORRILIO
{
    public class PathMoverNavMesh : NorneFen.GDK.PathMoverNavMesh
    {
        public new Actor actor => base.actor as Actor;
        [DataObservable]
        public new SceneRes sceneRes => base.sceneRes as SceneRes;

        Coroutine mStuckCoroutine;
        public float checkStuckDelay = 10;
        
        protected override void OnEnable()
        {
            base.OnEnable();
            // Started on each enable and stopped on disable, so one check loop runs at a time.
            mStuckCoroutine = StartCoroutine(ProcessCheckStuck());
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (mStuckCoroutine != null)
            {
                StopCoroutine(mStuckCoroutine);
                mStuckCoroutine = null;
            }
        }

        IEnumerator ProcessCheckStuck()
        {
            // Waits one frame before enabling the agent; the loop ends once the agent is
            // destroyed.
            yield return null;

            if (agent)
                agent.enabled = true;

            while (agent)
            {
                yield return new WaitForSeconds(checkStuckDelay);
                if (!agent.enabled)
                    LogMon.LogError("PathMoverNavMesh.ProcessCheckStuck() error : agent is not enabled !!!", this);
                if (!agent.isOnNavMesh)
                {
                    LogMon.LogWarning("PathMoverNavMesh.Update() warning : stuck checked (" + name + ")", this);
                    // Without an actor, scene or access point, the agent is only warned about, not
                    // moved.
                    if (actor && actor.sceneRes && actor.sceneRes.accessPoint)
                        agent.Warp(actor.sceneRes.accessPoint.position);
                }
            }
        }
    }
}
