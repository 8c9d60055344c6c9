/*
 * A loading dialog that holds a scene and an asset-bundle observer as observable data. It closes
 * itself on the first frame where no observer is assigned or the observer's progress equals 1.0
 * exactly.
 */
using UnityEngine;
using UnityEngine.UI;
using NorneFen;
using NorneFen.UI;

namespace TORRILIO
{
    public class UIDlgLoadingScene : UIDlgCommon
    {
        private Scene mScene;
        private AssetBundleObserver mAssetObserver;

        [DataObservable]
        public Scene scene
        {
            get
            {
                return mScene;
            }

            set
            {
                this.CheckUpdateData("scene", ref this.mScene, value);
            }
        }

        [DataObservable]
        public AssetBundleObserver assetObserver
        {
            get
            {
                return mAssetObserver;
            }

            set
            {
                this.CheckUpdateData("assetObserver", ref this.mAssetObserver, value);
            }
        }

        protected virtual void Update ()
        {
            // An unassigned observer closes the dialog on its first Update. The progress test is
            // an exact float equality, so the dialog closes only at exactly 1.0.
            if (!assetObserver || assetObserver.loadingProgress == 1.0f)
            {
                this.CloseDialog();
            }
        }
    }
}
