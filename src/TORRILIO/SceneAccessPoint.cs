/*
 * Marks a spot that Scene takes as its access point when the spot is added, and draws a unit cube
 * half a unit above it when selected in the editor.
 */
using UnityEngine;

using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    public class SceneAccessPoint : SceneObject
    {
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        protected virtual void OnDrawGizmosSelected()
        {
            Gizmos.DrawCube(transform.TransformPoint(Vector3.up * 0.5f), Vector3.one);
        }
    }
}
