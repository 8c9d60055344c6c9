/*
 * Flickering point light for a screen-space effect. Each frame it tests whether its bounds are in
 * view of the main camera. While visible, it stays in the shared static pointLightList that the
 * renderer reads. While visible, its attenuation also drifts randomly inside
 * lightAttenuationRange.
 */
namespace NorneFen.ImageEffect
{
	using System.Collections.Generic;
	using UnityEngine;

	public class ScreenSpacePointLight : MonoBehaviour
	{
		/// <summary>
		/// Maintained by the isVisible setter, which adds a light when it becomes visible and
		/// removes it when it stops.
		/// </summary>
		public static List<ScreenSpacePointLight> pointLightList = new List<ScreenSpacePointLight>();

		public Color lightColor;
		public Vector2 lightAttenuationRange = new Vector2(1f, 1.5f);
		public float lightAttenuation { get { return mLightAttenuation; } }
		public float radius = 3f;
		public float lightAttenuationSpeed = 0.5f;
		public float lightAttenuationTime = 0.1f;

		private float mLightAttenuation;
		private float mAttenuationVelocity;
		private Bounds mBounds;
		private bool mIsVisible = false;
		public bool isVisible
		{
			get { return mIsVisible; }
			set
			{
				// The equality check keeps the same light from being added twice.
				if (mIsVisible == value)
					return;
				mIsVisible = value;

				if (isVisible == true)
					pointLightList.Add(this);
				else
					pointLightList.Remove(this);
			}
		}

		protected virtual void Awake()
		{
			// Attenuation starts midway; with the default range (1, 1.5) that is 1.25.
			mLightAttenuation = (lightAttenuationRange.x + lightAttenuationRange.y) / 2f;
			// A cube of side 2 × radius (6 with the default 3). Only its center, min and max
			// corners are tested for visibility.
			mBounds = new Bounds(transform.position, Vector3.one * radius * 2f);
		}
		protected virtual void OnDisable()
		{
			// Leaving the list on disable keeps the renderer from drawing disabled lights.
			isVisible = false;
		}

		/// <summary>
		/// A point is visible when it projects inside the 0..1 viewport square and lies in front of
		/// the camera (positive depth).
		/// </summary>
		private static bool IsVisible(Camera camera, Vector3 position)
		{
			position = camera.WorldToViewportPoint(position);
			if (position.x < 0f || position.x > 1f)
				return false;
			if (position.y < 0f || position.y > 1f)
				return false;
			return position.z > 0f;
		}
		protected virtual void LateUpdate()
		{
			if (mBounds.center != transform.position)
				mBounds.center = transform.position;

			if (Camera.main == null)
				return;

			if (IsVisible(Camera.main, mBounds.center) || IsVisible(Camera.main, mBounds.min) || IsVisible(Camera.main, mBounds.max))
				isVisible = true;
			else
				isVisible = false;

			if (isVisible == true)
			{
				var delta = lightAttenuationSpeed * Time.unscaledDeltaTime;
				// The random step leans toward the range centre. At the lower bound t=0, so steps
				// fall in [0, delta]; at the upper bound t=1, so they fall in [-delta, 0]; at the
				// midpoint they fall in [-delta/2, delta/2]. Steps accumulate into a velocity, and
				// the clamp keeps attenuation inside the range.
				var t = Mathf.InverseLerp(lightAttenuationRange.x, lightAttenuationRange.y, mLightAttenuation);
				var minDelta = Mathf.Lerp(0, -delta, t);
				var maxDelta = Mathf.Lerp(delta, 0, t);

				var lightAttDelta = Random.Range(minDelta, maxDelta);

				mAttenuationVelocity += lightAttDelta;
				mLightAttenuation = Mathf.Clamp(mLightAttenuation + mAttenuationVelocity, lightAttenuationRange.x, lightAttenuationRange.y);
			}
		}

		protected virtual void OnDrawGizmos()
		{
			if (isVisible == true)
			{
				Gizmos.color = lightColor;
				Gizmos.DrawWireSphere(transform.position, radius);
			}
		}
	}
}
