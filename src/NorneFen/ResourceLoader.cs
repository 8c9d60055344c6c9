/*
 * Serializable data container that wraps one untyped ResourceReference and passes loading and
 * unloading through to it.
 */
using UnityEngine;

namespace NorneFen {
	[System.Serializable]
	public class ResourceLoader : DataContainer {
		public ResourceReference resourceRef = new ResourceReference();

		public Object resource {
			get { return this.resourceRef.resource; }
		}

		public virtual void MakeReference() {
		}

		public T LoadResource<T>() where T : Object {
			// Returns null when the loaded object is not a T.
			return this.resourceRef.LoadResource() as T;
		}

		public void UnloadResource() {
			this.resourceRef.UnloadResource();
		}
	}
}
