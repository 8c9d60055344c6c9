/*
 * Attaches a skinned mesh to whichever actor currently has this item equipped. It listens for
 * actor changes on actorRes, follows that actor's item and its equipment events, and sets
 * parentActorRes to the owning character's actor resource when the reported equipments are the
 * item's current ones, or to null otherwise. Setting parentActorRes calls RefreshHierarchy.
 * RefreshHierarchy takes the mesh from the object cache and binds it to the parent's
 * HierarchyInfo, or resets it and returns it to the cache when there is no parent. The cache hooks
 * drop the item subscription and the mesh, so a reused instance starts without them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
    //////////////////////////////////////// class ItemSkinned ////////////////////////////////////////
    public class ItemSkinned : MonoBehaviour
    {
        public ActorResBase actorRes;
        public SkinnedMeshChanger skinnedMeshPrefab;
        public Transform meshParent;

        /// <summary>
        /// Serialized but hidden, so the parent reference stays with the object without being
        /// editable in the Inspector.
        /// </summary>
        [SerializeField][HideInInspector]
        private ActorResBase mParentActorRes;

        protected Item          mItem;
        protected SkinnedMeshChanger mSkinnedMesh;

        /*************** virtual members ***************/

        protected virtual void Awake()
        {
            if (actorRes)
                actorRes.onChangeActor.Add(OnChangeActor);
        }

        protected virtual void Start()
        {
            // Dummy instances skip binding to the actor; OnReturnToCache sets isDummy back to
            // false.
            if (!isDummy) OnChangeActor(actorRes, null);
        }

        protected virtual void InstantiateFromCache()
        {
            if (!isDummy) OnChangeActor(actorRes, null);
        }

        protected virtual void OnDestroy()
        {
            if (actorRes)
                actorRes.onChangeActor.Remove(OnChangeActor);

            if (mItem)
                mItem.onChangeEquipments.Remove(OnChangeEquipped);

            mSkinnedMesh    = null;
        }

        protected virtual void OnReturnToCache()
        {
            // Instances always come back from the cache as non-dummies.
            isDummy = false;

            if (mItem)
            {
                mItem.onChangeEquipments.Remove(OnChangeEquipped);
                mItem = null;
            }

            if (mSkinnedMesh)
            {
                ObjectCacheManager.Destroy(mSkinnedMesh.gameObject);
                mSkinnedMesh = null;
            }
        }

        /*********************** interface methods ***********************/
        public bool isDummy { get; set; }

        public ActorResBase parentActorRes
        {
            get {return mParentActorRes;}

            set
            {
                mParentActorRes = value;
                // Every assignment rebuilds, even when the value is unchanged.
                RefreshHierarchy();
            }
        }

        /********************** event handlers **********************/

        private void OnChangeActor(ActorResBase _actorRes, ActorBase oldActor)
        {
            // Unsubscribe from the previous item first, so it stops calling OnChangeEquipped after
            // the switch.
            if (mItem) mItem.onChangeEquipments.Remove(OnChangeEquipped);

            mItem = (actorRes && actorRes.actor ? actorRes.actor.item : null);

            if (mItem) mItem.onChangeEquipments.Add(OnChangeEquipped);

            // Sync the parent immediately with the current equipment state; with no item this
            // passes null and clears the parent.
            OnChangeEquipped(mItem ? mItem.equipments : null);
        }

        private void OnChangeEquipped(IItemEquipments itemEquipments)
        {
            if (mItem && mItem.equipments != null && mItem.equipments == itemEquipments)
                parentActorRes  = mItem.ownerCharacter.actor.actorRes;
            else
                parentActorRes  = null;
        }

        /*********************** public methods ***********************/
        public void RefreshHierarchy()
        {
            // Without a prefab, no mesh is ever created or removed here.
            if (!skinnedMeshPrefab) return;

            if (parentActorRes)
            {
                if (!mSkinnedMesh)
                {
                    mSkinnedMesh    = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<SkinnedMeshChanger>(skinnedMeshPrefab, meshParent ? meshParent : transform, true);
                    // The first mesh created becomes actorRes.rawResource when none is set yet.
                    if (!actorRes.rawResource && mSkinnedMesh)
                        actorRes.rawResource = mSkinnedMesh.gameObject;

                    // Put the new mesh on this object's layer so it is filtered the same way by
                    // cameras and raycasts.
                    NorneFen.Util.Generic.SetLayer(mSkinnedMesh.transform, gameObject.layer);
                }

                HierarchyInfo hierarchy     = parentActorRes.GetComponent<HierarchyInfo>();
                // Without a HierarchyInfo the mesh still exists, but its bones are not bound.
                if (hierarchy)
                    mSkinnedMesh.ApplyHierarchy(hierarchy);
            }
            else if (mSkinnedMesh)
            {
                // Bones are reset before the mesh goes back to the cache, so a later reuse does
                // not keep this actor's skeleton.
                mSkinnedMesh.ResetBones();

                ObjectCacheManager.Destroy(mSkinnedMesh.gameObject);
                mSkinnedMesh    = null;
            }
        }
    }
}
