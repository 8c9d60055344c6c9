using UnityEngine;

namespace NorneFen.FX
{
    /// <summary>
    /// Keeps the start size a particle system had before it was first scaled, so repeated scaling
    /// starts from that size.
    /// </summary>
    public class ParticleSystemSizer : MonoBehaviour
    {
        public ParticleSystem particleSystem;
        public float originSize;
    }
}
