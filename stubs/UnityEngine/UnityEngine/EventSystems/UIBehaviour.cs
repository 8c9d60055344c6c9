// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour: the base of the UI components, the
// event system, its input modules and raycasters. Its messages are virtual, so a script deriving
// from one of these components overrides them and the player calls them on it.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected UIBehaviour()
		{
		}

		protected virtual void Awake()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		/// <summary>Whether the component is enabled on an active game object.</summary>
		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}
