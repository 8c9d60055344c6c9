// Stand-in for Unity's UnityEngine.ParticleSystemRenderer: the renderer of a ParticleSystem's
// particles; it keeps the renderer settings.
namespace UnityEngine
{
	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}
