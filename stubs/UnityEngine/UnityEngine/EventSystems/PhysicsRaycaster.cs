// Stand-in for Unity's UnityEngine.EventSystems.PhysicsRaycaster: the component of a camera that
// lets pointer events hit 3D colliders. The event system's raycasts find nothing here (the
// player's input device hands its taps to the objects), so it only marks the camera.
namespace UnityEngine.EventSystems
{
	public class PhysicsRaycaster : UIBehaviour
	{
	}
}
