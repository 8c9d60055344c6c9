/*
 * Authentication step that succeeds once the asset bundle manager is initialized, or at once when
 * no manager exists. The coroutine checks each frame and starts initialization whenever none is in
 * progress, so a failed attempt is started again. It ends when initialization completes or the
 * manager disappears.
 */
using System.Collections;
using UnityEngine;

namespace NorneFen
{
    public class AuthProcess_AssetBundle : MonoBehaviour, IAuthProcess, IDataContainer
    {
        [SerializeField]
        private bool _isEnabled = false;
        public bool isEnabled { get { return _isEnabled; } }

        public string authProcessName { get { return "AssetBundle"; } }

        [SerializeField]
        public bool _needReauth = false;
        public bool needReauth { get { return _needReauth; } }

        public bool authSuccess { get { return !ManagerBase<AssetBundleManager>.instance || ManagerBase<AssetBundleManager>.instance.isInitialized; } }

        public virtual IEnumerator ProcessAuthProcess()
        {
            while(ManagerBase<AssetBundleManager>.instance)
            {
                if (ManagerBase<AssetBundleManager>.instance.isInitialized) { break; }
                if (!ManagerBase<AssetBundleManager>.instance.isInitializing) { ManagerBase<AssetBundleManager>.instance.Initialize(); }
                yield return null;
            }
        }

        public virtual void SkipAuthProcess() { }

        public virtual void ClearAuthProcess() { }
    }
}
