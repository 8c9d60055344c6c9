using UnityEngine;

namespace Pelnevel.Utilities
{
	/// <summary>
	/// A script there is one of: instance finds it in the scene, or makes a game object for it
	/// the first time it is asked for.
	/// </summary>
	public abstract class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T mInstance;

		public static T instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = FindObjectOfType(typeof(T)) as T;

					if (mInstance == null)
					{
						mInstance = new GameObject(typeof(T).Name).AddComponent<T>();
					}
				}

				return mInstance;
			}
		}
	}
}
