using UnityEngine;

namespace NorneFen.FX
{
    public static class ParticleSystemExtension
    {
        /// <summary>
        /// Whether the system or any of its child systems still has live particles.
        /// </summary>
        public static bool IsAliveRecursive(this ParticleSystem particleSystem)
        {
            return particleSystem.IsAlive(true);
        }
    }
}
