// Stand-in for Unity's UnityEngine.UI.RawImage: a UI element that shows a texture. It keeps the
// texture.
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		[SerializeField]
		Texture mTexture;

		public Texture texture
		{
			get { return mTexture; }
			set { mTexture = value; }
		}

		/// <summary>The texture shown: the image's own, or else that of the material set on it.</summary>
		public Texture mainTexture
		{
			get
			{
				if (mTexture != null)
					return mTexture;

				return mMaterial != null ? mMaterial.mainTexture : null;
			}
		}
	}
}
