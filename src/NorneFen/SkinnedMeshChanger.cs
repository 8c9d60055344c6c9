/*
 * Rebinds a skinned mesh to another bone hierarchy by index. BuildTable matches each of the target
 * renderer's bones and its root bone by name in sourceHierarchy and stores the found indices, with
 * -1 when a name is missing. ApplyHierarchy then looks up those indices in another hierarchy's
 * children list, so BuildTable must run first and the new hierarchy must order its children as the
 * source does. ResetBones empties the bone slots, and OnValidate fills target and builds the table
 * when target is unset.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen
{
    public class SkinnedMeshChanger : MonoBehaviour
    {
        public HierarchyInfo          sourceHierarchy;
        public SkinnedMeshRenderer    target;
        public HierarchyInfo          targetHierarchy;
        public int                    rootBoneIndex;
        public List< int >            boneMatchingTables = new List< int >();

        [EditorButton( "BuildTable", "", "", false, 0f, true, true )]
        public bool                   buildTable;

        [EditorButton( "ApplyToTarget", "", "", false, 0f, true, true )]
        public bool                   applyToTarget;

        [EditorButton( "ResetBones", "", "", false, 0f, true, true )]
        public bool                   resetBones;

        public void BuildTable()
        {
            // Returns without clearing the old table when either reference is missing.
            if( !sourceHierarchy || !target ) return;

            Transform[] lBones = target.bones;
            boneMatchingTables.Clear();
            // A missing root bone or an unmatched name leaves -1.
            rootBoneIndex = target.rootBone ? sourceHierarchy.FindTransformIndex( target.rootBone.name ) : -1;
            if( rootBoneIndex < 0 ) LogMon.LogError( "SkinnedMeshChanger.BuildTable() error : can't find root bone transform '" + ( target.rootBone ? target.rootBone.name : "" ) + "' in source hierarchy !!!", null );
            for( int i = 0; i < lBones.Length; i++ ) {
                int lIndex = sourceHierarchy.FindTransformIndex( lBones[i].name );
                // Unmatched bones still add -1 so table positions stay aligned with target.bones.
                boneMatchingTables.Add( lIndex );
                if( lIndex < 0 ) LogMon.LogError( "SkinnedMeshChanger.BuildTable() error : can't find transform '" + lBones[i].name + "' in source hierarchy !!!", null );
            }
        }

        public void ApplyToTarget()
        {
            ApplyHierarchy( targetHierarchy );
        }

        public void ApplyHierarchy( HierarchyInfo hierarchy )
        {
            targetHierarchy = hierarchy;

            // Slots whose table entry is negative are skipped and stay null.
            Transform[] lBones = new Transform[boneMatchingTables.Count];
            for( int i = 0; i < boneMatchingTables.Count; i++ ) {
                if( boneMatchingTables[i] < 0 ) {
                    LogMon.LogError( "SkinnedMeshChanger.ApplyHierarchy() error : no matching bone index '" + i.ToString() + "' !!!", null );
                    continue;
                }
                // An index found in the source hierarchy is used on this hierarchy's children, so
                // both must list transforms in the same order.
                lBones[i] = hierarchy.children[boneMatchingTables[i]];
            }
            target.bones = lBones;
            target.rootBone = ( rootBoneIndex >= 0 )? hierarchy.children[rootBoneIndex] : null;
            if( !target.rootBone ) LogMon.LogError( "SkinnedMeshChanger.ApplyHierarchy() error : no matching root bone !!!", null );
        }

        public void ResetBones()
        {
            // Keeps the array length but clears every slot, so a later ApplyHierarchy can refill
            // it.
            target.bones = new Transform[boneMatchingTables.Count];
            target.rootBone = null;
        }

        protected virtual void OnValidate()
        {
            // Runs only while target is empty. If the object has no SkinnedMeshRenderer,
            // BuildTable returns early.
            if( !target ) {
                target = GetComponent<SkinnedMeshRenderer>();
                BuildTable();
            }
        }
    }
}
