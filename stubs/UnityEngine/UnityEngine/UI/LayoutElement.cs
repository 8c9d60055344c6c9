// Stand-in for Unity's UnityEngine.UI.LayoutElement: the layout settings of a UI element. Nothing
// is laid out here; it keeps whether the layout groups pass the element over.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		[SerializeField]
		bool mIgnoreLayout;

		public virtual bool ignoreLayout
		{
			get { return mIgnoreLayout; }
			set { mIgnoreLayout = value; }
		}
	}
}
