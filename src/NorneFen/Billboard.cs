/*
 * Turns the object each frame to point along the camera's viewing direction; zeroing the
 * quaternion's x and z keeps only its turn about the vertical axis.
 */
using UnityEngine;

namespace NorneFen
{
	public class Billboard : MonoBehaviour
    {
        public Camera targetCam;

		void	Start()
		{
            if (targetCam == null)
                targetCam = Camera.main;
        }

		void	Update()
		{
            Vector3 dir = -targetCam.transform.forward;
            Quaternion rotation = Quaternion.LookRotation(dir);
            rotation.x = 0;
            rotation.z = 0;
            transform.rotation = rotation;
        }
    }
}
