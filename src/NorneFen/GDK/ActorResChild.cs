/*
 * Keeps a child object aligned with the nearest ActorResBase found from its parent upward. Apply
 * copies the resource's rotation and an offset position, and scales the child from the resource's
 * radius and height. On enable, a coroutine hides the child by zeroing its scale until a resource
 * is found, retrying the search at the end of each frame. A second coroutine reapplies every frame
 * while updateEveryFrame is set. Setting actorRes to a new value applies at once, and the cache
 * hooks clear it.
 */
using UnityEngine;
using System.Collections;

namespace NorneFen.GDK
{
    [ExecuteInEditMode]
    public class ActorResChild : MonoBehaviour
    {

        ActorResBase mActorRes;

        public bool updateEveryFrame;

        public bool useRotation = true;
        public Vector3 rotation;
        public bool useOffset;
        public Vector3 offset;
        public bool useScale;
        [Range(0f, 1f)]
        public float radiusToHeight;
        public float baseRadius = 0.5f;
        public float baseHeight = 2;
        public float scale = 1f;
        /// <summary>
        /// Local scale captured in Awake. It is restored when no resource is set or after the child
        /// was hidden during setup.
        /// </summary>
        Vector3 mOriginScale;

        [EditorButton("Setup", "", "", false, 0f, true, true)]
        public bool setup;
        [EditorButton("Apply", "", "", false, 0f, true, true)]
        public bool apply;

        public ActorResBase actorRes
        {
            get { return mActorRes; }
            set
            {
                if (mActorRes == value) { return; }
                // Apply runs on every change, including a change to null, which restores the
                // original scale when useScale is set.
                mActorRes = value;
                Apply();
            }
        }

        public void Setup()
        {
            if (!actorRes)
            {
                actorRes = transform.parent.FindInParents<ActorResBase>();
            }
        }
        protected virtual void Awake()
        {
            mOriginScale = transform.localScale;
        }
        protected virtual void Start()
        {
        }
        protected virtual void OnEnable()
        {
            StartCoroutine(ProcessSetup());
            if (updateEveryFrame)
            {
                StartCoroutine(ProcessUpdate());
            }
        }
        protected virtual void InstantiateFromCache()
        {
            actorRes = null;
        }
        protected virtual void OnReturnToCache()
        {
            actorRes = null;
        }
        /// <summary>
        /// Setup just once after enable
        /// </summary>
        protected virtual IEnumerator ProcessSetup()
        {
            bool hidden = false;
            while (!actorRes)
            {
                // Zeroing the scale hides the child while it has no resource; the write is skipped
                // when the scale is already zero.
                if (transform.localScale != Vector3.zero)
                {
                    transform.localScale = Vector3.zero;
                }
                hidden = true;
                yield return new WaitForEndOfFrame();
                actorRes = transform.parent.FindInParents<ActorResBase>();
            }
            // The Awake scale comes back only when the child was hidden and useScale is off. With
            // useScale on, the Apply run by the actorRes setter has already sized the child.
            if (hidden && !useScale)
            {
                transform.localScale = mOriginScale;
            }
        }
        /// <summary>
        /// Update every frame
        /// </summary>
        protected virtual IEnumerator ProcessUpdate()
        {
            while (true)
            {
                // The flag is checked again each frame, so clearing updateEveryFrame ends the
                // loop. Setting it again later needs a new OnEnable to restart the loop.
                if (!updateEveryFrame) { yield break; }
                Apply();
                yield return new WaitForEndOfFrame();
            }
        }
        public void Apply()
        {
            if (!actorRes)
            {
                if (useScale && transform.localScale != mOriginScale)
                {
                    transform.localScale = mOriginScale;
                }
                return;
            }
            if (useRotation)
            {
                // The Euler offset is multiplied on the left, so it turns the child about world
                // axes after the resource's rotation.
                transform.rotation = Quaternion.Euler(rotation) * actorRes.transform.rotation;
            }
            if (useOffset)
            {
                // The offset is expressed along the resource's rotated axes but is not scaled by
                // it.
                transform.position = actorRes.transform.position + actorRes.transform.rotation * offset;
            }
            if (useScale && transform.parent)
            {
                // For example, radius 1 over a base of 0.5 gives 2 and height 3 over a base of 2
                // gives 1.5, so radiusToHeight 0.5 blends them to 1.75.
                var scaleByRadius = actorRes.radius / baseRadius;
                var scaleByHeight = actorRes.height / baseHeight;

                float uniformScale = Mathf.Lerp(scaleByRadius, scaleByHeight, radiusToHeight);

                var parScale = transform.parent.GetWorldScale();
                // get (uniform) scale in parent coordinate.
                // this scale is just of a parent object.
                var par = (parScale.x + parScale.y + parScale.z) / 3.0f;

                // Dividing by the parent's average world scale brings the child's world scale
                // close to uniformScale. For example, a parent scale of (2, 2, 2) with
                // uniformScale 1.75 gives a local scale of 0.875.
                var scaleVector = Vector3.one * uniformScale / par;
                if (transform.localScale != scaleVector)
                {
                    transform.localScale = scaleVector;
                }
            }
        }
    }
}
