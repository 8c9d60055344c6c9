// Stand-in for Unity's UnityEngine.EventSystems.PhysicsRaycaster: the component of a camera that
// lets pointer events hit 3D colliders. Physics casts find nothing here, so it only marks the
// camera.
namespace UnityEngine.EventSystems
{
	public class PhysicsRaycaster : UIBehaviour
	{
	}
}
