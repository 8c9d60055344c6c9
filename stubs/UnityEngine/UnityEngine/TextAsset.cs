// Stand-in for Unity's UnityEngine.TextAsset: a text file imported as an asset.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string mText;

		public TextAsset() : this(string.Empty)
		{
		}

		public TextAsset(string text)
		{
			mText = text ?? string.Empty;
			UnityPlayer.Register(this);
		}

		public string text
		{
			get { return mText; }
		}
	}
}
