// Stand-in for Xft's Xft.XWeaponTrail: the streak drawn behind a swung weapon, in its colour.
// Nothing is drawn in this player: the component keeps whether the trail is showing, and a
// smooth stop ends it once its fade time has passed.
using UnityEngine;

namespace Xft
{
	public class XWeaponTrail : MonoBehaviour
	{
		public Color MyColor = Color.white;

		private bool mActive;
		private float mFadeLeft;

		/// <summary>Starts showing the trail.</summary>
		public void Activate()
		{
			mActive = true;
			mFadeLeft = 0f;
		}

		/// <summary>Hides the trail at once.</summary>
		public void Deactivate()
		{
			mActive = false;
			mFadeLeft = 0f;
		}

		/// <summary>Fades the trail out over fadeTime seconds, then hides it.</summary>
		public void StopSmoothly(float fadeTime)
		{
			if (!mActive)
				return;

			if (fadeTime <= 0f)
				Deactivate();
			else
				mFadeLeft = fadeTime;
		}

		private void Update()
		{
			if (!mActive || mFadeLeft <= 0f)
				return;

			mFadeLeft -= Time.deltaTime;
			if (mFadeLeft <= 0f)
				Deactivate();
		}
	}
}
