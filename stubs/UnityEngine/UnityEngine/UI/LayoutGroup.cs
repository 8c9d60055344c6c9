// Stand-in for Unity's UnityEngine.UI.LayoutGroup: the base of the components that lay out their
// children. Nothing is laid out here; the scripts only tell these components apart by type.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
	}
}
