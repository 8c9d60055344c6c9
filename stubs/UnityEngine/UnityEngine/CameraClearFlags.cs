// Stand-in for Unity's UnityEngine.CameraClearFlags: what a camera clears its view to before
// drawing, with Unity's numbers.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		Nothing = 4,
	}
}
