using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// Turns its transform every frame by rotation, in degrees per second around its local axes.
	/// </summary>
	public class Rotator : MonoBehaviour
	{
		public Vector3 rotation = Vector3.zero;

		protected virtual void Update()
		{
			if (rotation != Vector3.zero)
				transform.Rotate(rotation * Time.deltaTime);
		}
	}
}
