using System;
using UnityEngine;

namespace TORRILIO
{
    /// <summary>
    /// A teleport in progress: where it goes (a scene, and a named target or a position in it)
    /// and how long it is cast before it happens.
    /// </summary>
    public class ActionInstanceTeleport : NorneFen.GDK.ActionInstanceBase
    {
        public Guid             sceneId;
        public string           targetName;
        public Vector3          targetPosition;
        /// <summary>
        /// Seconds left to cast; 0 teleports at once.
        /// </summary>
        public float            castingTime;

        /// <summary>
        /// Clears the destination so a pooled instance never carries an old one into a new teleport.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            sceneId                         = Guid.Empty;
            targetName                      = string.Empty;
            targetPosition                  = Vector3.zero;
            castingTime                     = 0f;
        }
    }
}
