// Stand-in for Unity's UnityEngine.UI.Graphic: the base of the UI elements that draw (Text,
// Image, RawImage). Nothing is drawn here: it keeps the colour, the material and whether
// raycasts may hit it, on the object's RectTransform.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material sDefaultMaterial;

		[SerializeField]
		protected Material mMaterial;
		[SerializeField]
		Color mColor = Color.white;
		[SerializeField]
		bool mRaycastTarget = true;

		/// <summary>The material a graphic draws with when it is given none.</summary>
		public static Material defaultGraphicMaterial
		{
			get
			{
				if (!sDefaultMaterial)
				{
					sDefaultMaterial = new Material(Shader.Find("UI/Default"));
					sDefaultMaterial.name = "Default UI Material";
				}
				return sDefaultMaterial;
			}
		}

		public virtual Color color
		{
			get { return mColor; }
			set { mColor = value; }
		}

		public virtual bool raycastTarget
		{
			get { return mRaycastTarget; }
			set { mRaycastTarget = value; }
		}

		/// <summary>The material set on the graphic, or the default one when none (null) is set.</summary>
		public virtual Material material
		{
			get { return mMaterial != null ? mMaterial : defaultGraphicMaterial; }
			set { mMaterial = value; }
		}

		/// <summary>The object's RectTransform; a plain Transform is turned into one.</summary>
		public RectTransform rectTransform
		{
			get
			{
				RectTransform rect = transform as RectTransform;
				return rect != null ? rect : gameObject.AddComponent<RectTransform>();
			}
		}
	}
}
