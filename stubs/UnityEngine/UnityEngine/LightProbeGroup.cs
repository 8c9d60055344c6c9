// Stand-in for Unity's UnityEngine.LightProbeGroup: a component that places light probes for
// baking.
namespace UnityEngine
{
	public sealed class LightProbeGroup : Behaviour
	{
	}
}
