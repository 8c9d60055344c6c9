// Stand-in for Unity's UnityEngine.SceneManagement.Scene: a handle to a loaded scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal SceneData data;

		public string name { get { return data != null ? data.name : null; } }

		/// <summary>
		/// This stub always builds the path as Assets/Scenes/ plus the name and .unity, while Unity
		/// returns the scene asset's real path wherever it lies.
		/// </summary>
		public string path { get { return data != null ? "Assets/Scenes/" + data.name + ".unity" : null; } }

		public int buildIndex { get { return data != null ? data.buildIndex : -1; } }

		public bool isLoaded { get { return data != null && data.isLoaded; } }

		public int rootCount { get { return data != null ? data.roots.Count : 0; } }

		public bool IsValid()
		{
			return data != null && !data.unloaded;
		}

		public GameObject[] GetRootGameObjects()
		{
			return data != null ? data.roots.ToArray() : new GameObject[0];
		}

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			if (data != null)
				rootGameObjects.AddRange(data.roots);
		}

		public override int GetHashCode()
		{
			return data != null ? data.GetHashCode() : 0;
		}

		public override bool Equals(object other)
		{
			return other is Scene && ((Scene)other).data == data;
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return a.data == b.data;
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return a.data != b.data;
		}
	}

	/// <summary>The stand-in's record of a scene: its name and root game objects.</summary>
	internal sealed class SceneData
	{
		public string name;
		public int buildIndex = -1;
		public bool isLoaded;
		public bool unloaded;
		public readonly List<GameObject> roots = new List<GameObject>();

		public Scene handle { get { return new Scene { data = this }; } }
	}
}
