using UnityEngine;

namespace NorneFen.VR
{
	/// <summary>
	/// VR 모습을 시뮬레이션 해주는 클래스
	/// </summary>
	public class SimulateVR : MonoBehaviour
	{
		/// <summary>
		/// 눈 역할을 해줄 트랜스폼. 지정되지 않았으면 MainCamera 태그를 가진 오브젝트. 그마저 없으면 Camera.main.
		/// </summary>
		public Transform eyeTransform;
		/// <summary>
		/// eyeTransform을 지정할 태그 이름
		/// </summary>
		public string eyeTransformTag = "MainCamera";
		/// <summary>
		/// 마우스 감도
		/// </summary>
		public float mouseSensitivity = 1f;
		/// <summary>
		/// 왼쪽 마우스 버튼이 눌려져 있는 동안 무시해서 위치를 잡는다. 유저는 UI를 조작하고 있다고 생각하고 넘어간다..
		/// </summary>
		public bool ignoreWhileButtonDown = true;
		/// <summary>
		/// 왼쪽 Shift나 오른 Shift키가 눌려있는 동안은 무시해서 위치를 잡는다. 유저는 UI를 조작하고 있다고 생각하고 넘어간다.
		/// </summary>
		public bool ignoreWhileShiftDown = true;

		protected virtual void Awake()
		{
			// Simulation only applies in the editor; in a player build the component disables
			// itself.
			if ( !Application.isEditor )
			{
				enabled = false;
				return;
			}

			if ( !eyeTransform && !string.IsNullOrEmpty( eyeTransformTag ) )
			{
				GameObject eyeObject = GameObject.FindGameObjectWithTag( eyeTransformTag );
				if ( eyeObject ) eyeTransform = eyeObject.transform;
			}
			if ( !eyeTransform && Camera.main ) eyeTransform = Camera.main.transform;
			// Rotation keeps using this transform even if eyeTransform is reassigned later.
			mRotationTransform = eyeTransform;
			// 처음 마우스 위치
			mMousePosition = new Vector2( Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height );
		}

		protected virtual void Update()
		{
			if ( !mRotationTransform ) return;

			// The position is refreshed before the early returns so held buttons or Shift don't
			// cause a jump when released.
			Vector2 previousMousePosition = mMousePosition;
			// 현재 마우스 위치
			mMousePosition = new Vector2( Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height );
			// 버튼이나 shift키가 눌려있는 동안은 위치 하지 않는다.
			if ( ignoreWhileButtonDown && Input.GetMouseButton( 0 ) ) return;
			if ( ignoreWhileShiftDown )
			{
				if ( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) ) return;
			}
			// 이전 위치와 현재 위치의 차이에 90도 만큼만 움직인다.
			Vector2 delta = mMousePosition - previousMousePosition;
			// Mouse position is normalised to 0..1, so dragging across the full screen width turns
			// 90 degrees at sensitivity 1.
			Vector3 eulerAngle = new Vector3( -delta.y, delta.x, 0 ) * 90f * mouseSensitivity;
			mRotationTransform.Rotate( eulerAngle ); // 회전시킨다.
			// Re-aiming along the same forward with world up removes the roll that Rotate
			// accumulates.
			mRotationTransform.LookAt( mRotationTransform.position + mRotationTransform.forward, Vector3.up ); // 수평은 유지양해 준다.
		}

		Vector2 mMousePosition;
		Transform mRotationTransform;
	}
}
