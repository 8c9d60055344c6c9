// Stand-in for Unity's UnityEngine.AnimatorStateInfo: what an Animator says of the state it
// plays: its name hashes, length and how far it has played.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		readonly string mName;
		readonly string mLayerName;
		readonly float mLength;
		readonly float mNormalizedTime;

		internal AnimatorStateInfo(string name, string layerName, float length, float normalizedTime)
		{
			mName = name;
			mLayerName = layerName;
			mLength = length;
			mNormalizedTime = normalizedTime;
		}

		/// <summary>Whether the state has that name, alone or after its layer's name and a dot.</summary>
		public bool IsName(string name)
		{
			if (string.IsNullOrEmpty(mName) || name == null)
				return false;
			return name == mName || name == mLayerName + "." + mName;
		}

		/// <summary>Animator.StringToHash of the layer's name, a dot and the state's name.</summary>
		public int fullPathHash
		{
			get { return string.IsNullOrEmpty(mName) ? 0 : Animator.StringToHash(mLayerName + "." + mName); }
		}

		/// <summary>Animator.StringToHash of the state's name.</summary>
		public int shortNameHash
		{
			get { return string.IsNullOrEmpty(mName) ? 0 : Animator.StringToHash(mName); }
		}

		/// <summary>Seconds of one pass of the state.</summary>
		public float length
		{
			get { return mLength; }
		}

		/// <summary>Passes played: 0 at the start, 1 at the end of the first pass, and on for a state that loops.</summary>
		public float normalizedTime
		{
			get { return mNormalizedTime; }
		}
	}
}
