/*
 * Moves a character toward a point in one of three ways. With isDirection set, the path mover's
 * velocity steers toward a point each frame until stopped. Otherwise the path mover's MoveTo walks
 * to the arg position, following changes to arg, until a stop request, loss of scene or movable
 * status, controller refusal, arrival or a stall. Without a mover the actor is stepped in a fixed
 * direction. NewActionInstance supplies the ActionInstanceMove that ProcessExecute casts to, and
 * ProcessStop halts the mover.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    /*
     * @brief Move
     */
    public class ActionMove : Action
    {
        // ################################################
        // # Const / Static variables
        // ################################################
        public static float             stopThresholdTime               = 0.1f;
        /// <summary>
        /// A move counts as stalled only after the mover has not moved for both 0.1 s and 4 frames.
        /// At 60 fps 4 frames last about 0.067 s, so the time limit decides (about 6 frames); at 20
        /// fps 0.1 s is 2 frames, so the frame limit decides.
        /// </summary>
        public static int               stopThresholdFrame              = 4;

        // ################################################
        // # Trigger / Operator
        // ################################################
        public override ActionType      actionType
        {
            get
            {
                return ActionType.Move;
            }
        }

        // ################################################
        // # Instance
        // ################################################
        public override ActionInstanceBase NewActionInstance()
        {
            // ProcessExecute casts to ActionInstanceMove to read isDirection and direction, so
            // move instances need to come from here.
            return ObjectPoolManager.New<ActionInstanceMove>();
        }

        // ################################################
        // # Check Methods
        // ################################################
        public override bool            IsExecutable(ActorBase source, ActorBase target, object arg)
        {
            // While a ResourceVisualizer exists every move is allowed and the checks below are
            // skipped.
            if (ResourceVisualizer.instance)
            {
                return true;
            }
            if (source as CharacterActor == null)
            {
                return false;
            }
            // Only a character in Normal status may start moving.
            if (source.character && (source.character as Character).status != CharacterStatus.Normal)
            {
                return false;
            }
            return base.IsExecutable(source, target, arg);
        }

        // ################################################
        // # Sequence
        // ################################################
        protected override IEnumerator  ProcessExecute(ActionInstanceBase actionInstance)
        {
            if (actionInstance.source && actionInstance.source.debug)
            {
                DebugAction(actionInstance);
            }

            // The arg is unboxed as the destination, so it must hold a Vector3.
            var instance                    = actionInstance as ActionInstanceMove;
            var position                    = (Vector3)instance.arg;
            var distance                    = Math.DistanceXY(instance.source.position, position);
            var moveSpeed                   = (instance.source.character as Character).factorContainer.MoveSpeed;
            var sourceActor                 = instance.source as Actor;
            var mover                       = sourceActor.character ? sourceActor.character.pathMover : null;
            // A speed of zero or less is logged but does not end the action.
            if (moveSpeed <= 0)
            {
                LogMon.LogError("ActionMove.ProcessExecute() error : actor("+ sourceActor.name + ") moveSpeed(" + moveSpeed + ") is not valid !!!");
            }
            var animator                    = instance.source.actorRes ? instance.source.actorRes.actorAnimator : null;
            // The animation is started only when another action is showing (names compared
            // ignoring case), so a running move animation is not restarted.
            if (animator && !animator.currentActionName.Equals(actionName, System.StringComparison.OrdinalIgnoreCase))
            {
                animator.ExecuteAction(actionInstance);
            }

            if (ResourceVisualizer.instance)
            {
                while (!instance.requestStop)
                {
                    yield return null;
                }
            }

            // Rotation updates are turned on so the mover turns the actor as it goes.
            if (mover && !mover.updateRotation)
            {
                mover.updateRotation        = true;
            }

            // Directional mode; it ends on request, loss of the scene or when the character can no
            // longer move, then stops the mover.
            if (instance.isDirection)
            {
                if (!sourceActor.sceneRes)
                {
                    yield break;
                }

                if (mover)
                {
                    mover.directionalMove       = true;
                }

                var currPosition                = sourceActor.position;
                var lastPosition                = sourceActor.position;
                while (!instance.requestStop)
                {
                    if (actionInstance.source && actionInstance.source.debug)
                    {
                        DebugAction(actionInstance);
                    }
                    yield return null;

                    if (!sourceActor.sceneRes)
                    {
                        break;
                    }
                    if (!sourceActor.character.isMovable)
                    {
                        break;
                    }

                    currPosition            = sourceActor.position;
                    // Off walkable ground, the nearest walkable point between the last and current
                    // positions is used for steering only; the actor's position is not set here.
                    if (!sourceActor.sceneRes.IsWalkable(currPosition))
                    {
                        currPosition        = sourceActor.sceneRes.GetNearestWalkable(lastPosition, currPosition);
                    }

                    // The direction field is used as a point to head toward: with the actor at
                    // (0,0,0) and direction (3,5,4), y is flattened to give (3,0,4) and dir
                    // becomes (0.6,0,0.8).
                    var target              = instance.direction;
                    target.y                = currPosition.y;
                    sourceActor.LookAt(target);
                    var dir                 = (target - currPosition).normalized;
                    var newPos              = currPosition + dir * moveSpeed * Time.deltaTime;
                    // This branch steers only through the mover, so without a path mover the
                    // actor is not moved.
                    if (mover && !mover.directionalMove)
                    {
                        mover.directionalMove = true;
                    }
                    if (mover)
                    {
                        // Speed is applied as velocity, so the mover covers moveSpeed units per
                        // second along dir.
                        mover.velocity      = dir * moveSpeed;
                    }
                    lastPosition            = currPosition;
                }
                if (mover)
                {
                    mover.Stop();
                }
                yield break;
            }

            // Path mode: the mover walks to the position while this loop watches for reasons to
            // end.
            if (mover)
            {
                var lastPosition            = mover.transform.position;
                var movedTime               = Time.time;
                var movedFrame              = Time.frameCount;

                // Directional steering is turned off before MoveTo, and turned off again each
                // frame if something turns it back on.
                mover.directionalMove       = false;
                mover.MoveTo(position, moveSpeed);
                while (true)
                {
                    if (actionInstance.source && actionInstance.source.debug)
                    {
                        DebugAction(actionInstance);
                    }
                    yield return null;
                    if (mover.directionalMove)
                    {
                        mover.directionalMove   = false;
                    }
                    if (mover && !mover.updateRotation)
                    {
                        mover.updateRotation    = true;
                    }

                    // Any change in the mover's position resets the stall clock to this frame.
                    if (mover.transform.position != lastPosition)
                    {
                        movedTime           = Time.time;
                        movedFrame          = Time.frameCount;
                        lastPosition        = mover.transform.position;
                    }

                    if (instance.requestStop)
                    {
                        break;
                    }

                    // arg is reread each frame, so changing it on the running instance sends the
                    // mover to the new point.
                    var newPosition         = (Vector3)instance.arg;
                    if (position != newPosition)
                    {
                        if (sourceActor.debug)
                        {
                            LogMon.Log("ActionMove.ProcessExecute() : target position is changed (" + position.ToString() + " -> " + newPosition.ToString() + ")");
                        }
                        position            = newPosition;
                        mover.MoveTo(position, moveSpeed);
                    }
                    if (!sourceActor.sceneRes)
                    {
                        break;
                    }
                    if (!sourceActor.character.isMovableStatus)
                    {
                        break;
                    }
                    if (!sourceActor.character.controller.IsMovableToward(actionInstance.target as CharacterActor))
                    {
                        break;
                    }
                    // Arrival compares only x and z exactly; height is ignored.
                    if (position.x == sourceActor.position.x && position.z == sourceActor.position.z)
                    {
                        break;
                    }

                    var elapsedTime         = Time.time - movedTime;
                    var elapsedFrame        = Time.frameCount - movedFrame;

                    // Both limits must be passed before the move is treated as stalled.
                    if (elapsedTime >= stopThresholdTime && elapsedFrame >= stopThresholdFrame)
                    {
                        if (sourceActor.debug && sourceActor.position != position && D.selfCharacter.actor == sourceActor)
                        {
                            LogMon.LogWarning("ActionMove.ProcessExecute() : Stopped before arrival (" + sourceActor.position.ToString() + " / " + position.ToString() + ")", sourceActor);
                        }
                        break;
                    }
                }
                // Every exit from the loop comes here, so the mover is stopped however path mode
                // ends.
                mover.Stop();
            }
            else
            {
                // Fallback with no mover: the time is distance over speed, and each step moves
                // along the unit direction at that speed. At speed 2 over distance 10, it runs 5
                // s at 2 units per second.
                var duration                    = distance / moveSpeed;
                // The direction keeps its height difference, while the facing below is flattened
                // to the actor's own height.
                var direction                   = (position - sourceActor.position).normalized;
                var elapsed                     = 0.0f;

                var lookAt                      = position;
                lookAt.y                        = sourceActor.position.y;
                instance.source.LookAt(lookAt);

                while (elapsed < duration && !instance.requestStop)
                {
                    if (actionInstance.source && actionInstance.source.debug)
                    {
                        DebugAction(actionInstance);
                    }

                    yield return null;

                    if (!sourceActor.sceneRes)
                    {
                        break;
                    }
                    if (!sourceActor.character.isMovable)
                    {
                        break;
                    }

                    elapsed                    += Time.deltaTime;

                    var newPosition             = sourceActor.position + direction * moveSpeed * Time.deltaTime;
                    sourceActor.position        = newPosition;
                }
            }
        }

        /// <summary>
        /// Only stops the path mover; with no character or mover nothing happens.
        /// </summary>
        protected override IEnumerator  ProcessStop(ActionInstanceBase actionInstance)
        {
            var actor                       = actionInstance.source  as Actor;
            var mover                       = actor.character ? actor.character.pathMover : null;
            if (mover)
            {
                mover.Stop();
            }
            yield break;
        }
    }
}
