/*
 * Adds dissolve control to the library FX player: it plays on child MeshRenderers and
 * SkinnedMeshRenderers and stops on the children; both calls do nothing when no Dissolve is
 * assigned.
 */
using UnityEngine;
using NorneFen.FX;

namespace TORRILIO
{
    public class FXPlayer : NorneFen.FX.FXPlayer
    {
        public Dissolve dissolve;

        public void Dissolve()
        {
            if (dissolve)
            {
                dissolve.PlayAllChildren(false, typeof(MeshRenderer), typeof(SkinnedMeshRenderer));
            }
        }

        public void Undissolve()
        {
            if (dissolve)
            {
                dissolve.StopAllChildren(false);
            }
        }
    }
}
