// Stand-in for Unity's UnityEngine.Texture: the base of the image assets; it keeps its size.
// Nothing is drawn or uploaded to a GPU.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int mWidth;
		internal int mHeight;

		protected Texture()
		{
		}

		public virtual int width
		{
			get { return mWidth; }
		}

		public virtual int height
		{
			get { return mHeight; }
		}
	}
}
