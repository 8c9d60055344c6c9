using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace TORRILIO
{
    [ExecuteInEditMode]
    public class ScenePather : MonoBehaviour
    {
        /// <summary>
        /// SceneOptimize Result Transform
        /// </summary>
        public SceneOptimizer optimizer;
        /// <summary>
        /// Origin Transform
        /// </summary>
        public Transform originParent;
        [EditorButton("ImportForNavMesh")]
        public bool importForNavMesh;
        [AssetGuid(typeof(Material))]
        public List<string> walkableMaterials = new List<string> ();
        [AssetGuid(typeof(Material))]
        public List<string> notWalkableMaterials = new List<string> ();
        public void ImportForNavMesh ()
        {
#if UNITY_EDITOR
            HashSet<Material> walkables = new HashSet<Material> (), notWalkables = new HashSet<Material> ();
            foreach (string guid in walkableMaterials)
            {
                Material mat = (Material)AssetDatabase.LoadAssetAtPath (AssetDatabase.GUIDToAssetPath (guid), typeof(Material));
                walkables.Add (mat);
            }
            foreach (string guid in notWalkableMaterials)
            {
                Material mat = (Material)AssetDatabase.LoadAssetAtPath (AssetDatabase.GUIDToAssetPath (guid), typeof(Material));
                notWalkables.Add (mat);
            }
            MakeWalkable (transform, walkables, notWalkables);
#endif
        }
        private void MakeWalkable (Transform transform, HashSet<Material> walkables, HashSet<Material> notWalkables)
        {
#if UNITY_EDITOR
            Renderer renderer = transform.GetComponent<Renderer> ();
            if (renderer&&walkables.Overlaps(renderer.sharedMaterials))
                transform.gameObject.isStatic = true;
            else
            if (renderer && notWalkables.Overlaps(renderer.sharedMaterials))
                transform.gameObject.isStatic = false;
            foreach (Transform child in transform)
                MakeWalkable (child, walkables, notWalkables);
#endif
        }
        [EditorButton("CompleteBake")]
        public bool completeBake;

        public void CompleteBake ()
		{
			UnityUtil.ClearChildren (originParent ? originParent : transform);
			if (originParent && originParent != transform)
				foreach (Transform child in transform)
					child.gameObject.SetActive(false);
			if (optimizer)
				optimizer.gameObject.SetActive(true);
		}
    }
}
