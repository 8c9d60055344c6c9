/*
 * Sets this object's world rotation every LateUpdate from a target transform, either facing it or
 * copying its rotation, optionally limited to a turn about the vertical axis, then combined with a
 * fixed Euler offset. The target comes from the rotator field or a tag lookup, retried on Start,
 * OnEnable, each scene load and each LateUpdate while it is missing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using NorneFen.UI;

namespace NorneFen.Util
{
	public class AbsoluteRotator : MonoBehaviour
    {
		public	Transform	rotator;
		public	string		rotatorTag;
		public	Vector3		rotation		= Vector3.zero;
		public	bool		lookAtRotator	= true;
		public	bool		fixYAxis		= true;

		protected virtual void Awake()
		{
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		protected virtual void OnDestroy()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}

		protected virtual void	Start()
		{
			FindRotator();
		}

		protected virtual void	OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			FindRotator();
		}

		protected virtual void	OnEnable()
		{
			FindRotator();
		}

		public void FindRotator()
		{
			if (!rotator)
			{
				if (false == string.IsNullOrEmpty(rotatorTag))
				{
					GameObject go = GameObject.FindGameObjectWithTag(rotatorTag);
					if (go)
						rotator = go.transform;
				}
			}
			Rotate();
		}

        protected virtual void	LateUpdate()
        {
            if (rotator == null)
            {
                FindRotator();
                return;
            }

			Rotate();
        }

		protected virtual void	Rotate()
		{
            if (rotator)
            {
				// Equal positions would give a zero look direction, so the target's rotation is
				// copied instead.
				Quaternion rot = lookAtRotator && rotator.position != transform.position
										? Quaternion.LookRotation(rotator.position - transform.position, Vector3.up)
	                                    : rotator.rotation;

				if (fixYAxis)
				{
					rot.x = 0;
					rot.z = 0;
				}
				// The offset multiplies from the left, so it is applied after rot, about world
				// axes; with no target the offset alone is the rotation.
				rot = Quaternion.Euler(rotation) * rot;

				if (transform.rotation != rot)
					transform.rotation = rot;
            }
            else
			{
				Quaternion rot = Quaternion.Euler(rotation);
				if (transform.rotation != rot)
					transform.rotation = rot;
			}
		}
    }
}
