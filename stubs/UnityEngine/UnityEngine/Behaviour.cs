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

		/// <summary>
		/// The per-frame work of an engine component (an agent moving, an animator's clock),
		/// called after the scripts' Update while the component is enabled and active, once it has
		/// asked for it with UnityPlayer.AddEngineUpdate.
		/// </summary>
		internal virtual void EngineUpdate()
		{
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
