// Stand-in for Unity's UnityEngine.ResourceRequest: an asynchronous Resources.LoadAsync.
namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object mAsset;

		public Object asset { get { return mAsset; } }
	}
}
