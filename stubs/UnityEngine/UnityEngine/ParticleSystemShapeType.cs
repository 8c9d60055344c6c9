// Stand-in for Unity's UnityEngine.ParticleSystemShapeType: the shape a particle system emits
// from, with Unity's numbers.
namespace UnityEngine
{
	public enum ParticleSystemShapeType
	{
		Cone = 4,
		Circle = 10,
		SkinnedMeshRenderer = 14,
	}
}
