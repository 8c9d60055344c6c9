// Stand-in for Unity's UnityEngine.AudioListener: the ears of the scene, usually on the camera.
// Nothing is heard.
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
	}
}
