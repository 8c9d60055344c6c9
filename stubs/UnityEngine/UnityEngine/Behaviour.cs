// Stand-in for Unity's UnityEngine.Behaviour: a component that can be enabled; turning it on or
// off sends OnEnable or OnDisable while its game object is active.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value)
					return;

				mEnabled = value;
				UnityPlayer.UpdateEnabled(this);
			}
		}

		internal void SetEnabledRaw(bool value)
		{
			mEnabled = value;
		}

		public bool isActiveAndEnabled
		{
			get { return mEnabled && gameObject != null && gameObject.activeInHierarchy; }
		}
	}
}
