// Stand-in for Unity's UnityEngine.LightProbes: the baked light probes of the loaded scenes, as
// LightmapSettings holds them.
namespace UnityEngine
{
	public sealed class LightProbes : Object
	{
	}
}
