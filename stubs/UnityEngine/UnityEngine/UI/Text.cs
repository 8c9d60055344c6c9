// Stand-in for Unity's UnityEngine.UI.Text: a UI label. It keeps the string it shows.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		[SerializeField]
		string mText = string.Empty;

		public virtual string text
		{
			get { return mText; }
			set { mText = value ?? string.Empty; }
		}
	}
}
