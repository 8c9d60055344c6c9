/*
 * Flattens root and all its descendants into children, depth first, and finds them by name through
 * a name-to-index dictionary built on demand.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace NorneFen
{
	///	<summary>
	///	Get children transform.
	/// </summary>
	public class HierarchyInfo : MonoBehaviour
    {
		public Transform		root;
        [EditorButton("SetupHierarchy")]
        public bool             setupHierarchy;
        
        public List<Transform>  children = new List<Transform>();
        Dictionary<string, int> mChildrenDict = new Dictionary<string, int>();

        public void SetupHierarchy()
        {
            children.Clear();
            AddTransform(root);
        }

        public void BuildDict()
        {
            mChildrenDict.Clear();
            // Dictionary.Add throws on a repeated key, so two transforms with the same name make
            // this fail.
            for (int index = 0; index < children.Count; ++index)
                mChildrenDict.Add(children[index].name, index);
        }

		public int			FindTransformIndex(string name)
		{
			// The dictionary is rebuilt only when its entry count differs from the list's.
			if (mChildrenDict.Count != children.Count)
                BuildDict();

            int index;
            if (mChildrenDict.TryGetValue(name, out index) == false)
                return -1;
            return index;
        }

		public Transform	FindTransform(string name)
		{
			int index = FindTransformIndex(name);
            if (index < 0)
                return null;
            
            return children[index];
        }

        void AddTransform(Transform transform)
        {
            // Pre-order, so a parent precedes its subtree: root A with children B (holding C) and
            // D gives A, B, C, D.
            children.Add(transform);
            for (int index = 0; index < transform.childCount; ++index)
            {
                Transform child = transform.GetChild(index);
                AddTransform(child);
            }
        }
    }
}
