/*
 * A singleton component, found or created on first use, that keeps a list of IDisposable objects
 * and calls Dispose on each when the application quits. A newly created instance sits on a hidden
 * GameObject that is not saved with the scene and persists across scene loads. The component also
 * runs in edit mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelnevel.Utilities
{
	[ExecuteInEditMode()]
	public class GDisposableCleaner : MonoBehaviour
	{
		private static GDisposableCleaner _singleton;
		private List<IDisposable> disposableObjects;

		[NonSerialized]
		public int numTrackedObjects;

		public static GDisposableCleaner instance
		{
			get
			{
				if (_singleton == null)
				{
					_singleton = FindObjectOfType(typeof(GDisposableCleaner)) as GDisposableCleaner;

					if (_singleton == null)
					{
						_singleton = new GameObject("[@GFlusher]").AddComponent<GDisposableCleaner>();
						_singleton.gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave;
					}
				}

				return _singleton;
			}
		}

		void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		public void AddObjectToTrack(IDisposable obj)
		{
			// The list is created on the first add, and numTrackedObjects mirrors its count. An
			// object added twice is disposed twice.
			if (disposableObjects == null) disposableObjects = new List<IDisposable>();

			disposableObjects.Add(obj);
			numTrackedObjects = disposableObjects.Count;
        }

		void OnApplicationQuit()
		{
			if (disposableObjects == null) return;

			foreach (IDisposable obj in disposableObjects)
			{
				obj.Dispose();
			}
		}
	}
}
