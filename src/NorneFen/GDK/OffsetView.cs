/*
 * Places the camera target at a fixed offset from a tracked transform, either in world axes or
 * turned by the transform's forward with one axis flattened out. ViewController calls
 * UpdateTargetView during its target pass.
 */
using UnityEngine;

namespace NorneFen.GDK
{
	public class OffsetView : View
	{
		public Transform targetTransform;
		public Vector3 offset;

		public enum RotationType
		{
			None,
			XYZ,
			XY,
			XZ,
			YZ,
		}

		public RotationType rotationType = RotationType.XZ;

		public OffsetView() { }

		public override bool isTargetView { get { return true; } }
		public override bool isResultView { get { return false; } }

		public override void UpdateTargetView(ViewParameters viewParameters)
		{
			if (!targetTransform)
				return;

			var forward = targetTransform.forward;
			var updateLookRot = true;

			// XYZ has no case here, so it keeps the full forward vector. XZ, the default, zeroes
			// y, so the offset turns with the target's heading but ignores its pitch.
			switch (rotationType)
			{
				case (RotationType.None):
					viewParameters.targetPosition = targetTransform.position + offset;
					updateLookRot = false;
					break;

				case (RotationType.XY):
					forward.z = 0f;
					forward.Normalize();
					break;

				case (RotationType.XZ):
					forward.y = 0f;
					forward.Normalize();
					break;

				case (RotationType.YZ):
					forward.x = 0f;
					forward.Normalize();
					break;
			}

			if(updateLookRot)
				viewParameters.targetPosition = targetTransform.position + Quaternion.LookRotation(forward, Vector3.up) * offset;
		}
	}
}
