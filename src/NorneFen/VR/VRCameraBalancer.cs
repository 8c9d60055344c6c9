using UnityEngine;

namespace NorneFen.VR
{
	public class VRCameraBalancer : MonoBehaviour
	{
		/// <summary>
		/// Keeps only the local yaw, zeroing pitch and roll every frame after other updates.
		/// </summary>
		protected virtual void LateUpdate()
		{
			// 카메라가 default로 들고 있어주는 rotation은 이상하므로 고쳐준다.
			transform.localRotation = Quaternion.Euler( Vector3.up * transform.localRotation.eulerAngles.y );
		}
	}
}
