using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorneFen
{
	/// <summary>
	/// Waits until the bundle that holds a level has finished loading, then loads the level.
	/// </summary>
	public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
	{
		private string mLevelName;
		private bool mIsAdditive;

		private AsyncOperation mRequest;
		private bool mIsDone = false;

		public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive) : base(assetBundleName)
		{
			mLevelName = levelName;
			mIsAdditive = isAdditive;
		}

		/// <summary>
		/// The bundle's loading makes the first half, the level's the second.
		/// </summary>
		public override float Progress
		{
			get
			{
				if (mIsDone)
					return 1f;

				if (mRequest != null)
					return 0.5f + mRequest.progress * 0.5f;

				AssetBundleInfo bundle = assetBundle;
				return bundle ? bundle.loadingProgress * 0.5f : 0f;
			}
		}

		/// <summary>
		/// A bundle that ends without loading ends the operation without the level.
		/// </summary>
		public override bool IsDone()
		{
			if (mIsDone)
				return true;

			if (mRequest == null)
			{
				AssetBundleInfo bundle = assetBundle;
				if (bundle && bundle.isLoadingOrWaiting)
					return false;

				if (!bundle || !bundle.isLoaded)
				{
					LogMon.LogError("AssetBundleLoadLevelOperation.IsDone() error : AssetBundle (" + assetBundleName + ") is not loaded, Level (" + mLevelName + ") !!!");
					mIsDone = true;
					return true;
				}

				mRequest = SceneManager.LoadSceneAsync(mLevelName, mIsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
				if (mRequest == null)
				{
					mIsDone = true;
					return true;
				}
			}

			mIsDone = mRequest.isDone;
			return mIsDone;
		}
	}
}
