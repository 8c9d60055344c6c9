/*
 * Forces the camera's aspect ratio to setAspectRatio every frame, in edit mode too, starting from
 * the camera's own aspect captured in Start.
 */
using UnityEngine;

namespace NorneFen
{
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	public class AspectRatio : MonoBehaviour
    {
		protected Camera	mCamera;
		public float		setAspectRatio;
		public float		getAspectRatio;
	    
	    void Start()
	    {
			mCamera				= GetComponent<Camera>();
			getAspectRatio = setAspectRatio	= mCamera.aspect;
	    }

		void Update()
		{
			getAspectRatio		= mCamera.aspect;
			mCamera.aspect	= setAspectRatio;
		}
	}
}
