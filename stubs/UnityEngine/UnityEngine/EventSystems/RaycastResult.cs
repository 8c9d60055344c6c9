// Stand-in for Unity's UnityEngine.EventSystems.RaycastResult: one hit of an event system
// raycast, the object hit and where. The stand-in's event system raycasts find nothing, so
// results are the ones a caller fills in.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		GameObject mGameObject;

		public float distance;
		public Vector3 worldPosition;
		public Vector2 screenPosition;

		public GameObject gameObject
		{
			get { return mGameObject; }
			set { mGameObject = value; }
		}

		public override string ToString()
		{
			if (mGameObject == null)
				return "nothing";

			return mGameObject.name + " at " + worldPosition + " (screen " + screenPosition + "), distance " + distance;
		}
	}
}
