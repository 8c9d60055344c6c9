/*
 * Spawns copies of an object and scatters them: an instance whose isClone is false makes
 * cloneCount copies in Start, and instances with isClone true get a new random local position and
 * uniform scale every frame.
 */
using UnityEngine;
using NorneFen.UI;
using NorneFen.Util;

namespace NorneFen
{
	///	<summary>
	///	Random transform(Clone test).
	/// </summary>
	public class RandomTransform : MonoBehaviour
    {
		public bool				rotateRandom;
		public Vector2			moveRangeX		= new Vector2(-100, 100);
		public Vector2			moveRangeY		= new Vector2(-100, 100);
		public Vector2			moveRangeZ		= new Vector2(-100, 100);
		public Vector2			scaleRange		= new Vector2(0.1f, 10);
		public int				cloneCount		= 100;

		public bool				isClone;
		Transform				mTransform;

		void Start()
		{
			mTransform	= transform;

			if (false == isClone)
			{
				// isClone is raised only while the loop runs and cleared after it, so the original
				// ends with it false and Update leaves it in place.
				isClone = true;
				for (int index = 0; index < cloneCount; ++index)
				{
					NorneFen.Util.Generic.Instantiate(this);
				}
				isClone = false;
			}
		}

		void Update()
		{
			if (false == isClone)
				return;

			Vector3 position;
			position.x = Random.Range(moveRangeX.x, moveRangeX.y);
			position.y = Random.Range(moveRangeY.x, moveRangeY.y);
			position.z = Random.Range(moveRangeZ.x, moveRangeZ.y);
			mTransform.localPosition = position;

			Vector3 scale = Vector3.one;
			scale *= Random.Range(scaleRange.x, scaleRange.y);
			mTransform.localScale = scale;
		}
	}
}
