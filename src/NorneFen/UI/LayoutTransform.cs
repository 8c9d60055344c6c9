/*
 * Captures a Transform's local position, rotation and scale, so the snapshot is relative to the
 * parent, and restores them on Apply; a missing target makes both calls no-ops.
 */
using UnityEngine;

namespace NorneFen.UI
{
	[System.Serializable]
	public class LayoutTransform : ILayoutControl
	{
		public Transform transform;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;

		public LayoutTransform(Transform transform)
		{
			this.transform = transform;
			Save();
		}

		public void Save()
		{
			if (!transform) return;

			position = transform.localPosition;
			rotation = transform.localRotation;
			scale = transform.localScale;
		}

		public void Apply()
		{
			if (!transform) return;

			transform.localPosition = position;
			transform.localRotation = rotation;
			transform.localScale = scale;
		}
	}
}
