/*
 * Scrolls the main texture offset of this object's renderer material within a range on each axis.
 * Awake works out how long each axis takes to cross its range, and Play puts the offset at the
 * starting edge. Update moves the offset each frame, either from global time, so instances with
 * equal settings stay in step, or by adding speed times frame time. On crossing an edge the offset
 * is clamped, then it stops, waits loopDelay or jumps back to the start edge.
 */
using UnityEngine;

namespace NorneFen.FX
{
    public class UvAnimation : MonoBehaviour
    {
        public Vector2 scrollRangeX = new Vector2(0f, 1f);
        public Vector2 scrollRangeY = new Vector2(0f, 1f);

        public float scrollSpeedX = 1f;
        public float scrollSpeedY;

        public float loopDelay;

        public bool useGlobalTime = true;
        public bool loop = true;
        public bool autoDestruct;

        protected Renderer mRenderer;
        protected Material mMaterial;
        protected float mDelayLeftTime;
        protected float mDurationX;
        protected float mDurationY;
        protected float mDuration;

        bool mActivated;
        public bool activated { get { return mActivated; } }

        protected virtual void Awake()
        {
            mRenderer = GetComponent<Renderer>();
            // Renderer.material returns a per-renderer copy, so offsets written here don't change
            // other renderers sharing the asset.
            mMaterial = mRenderer ? mRenderer.material : null;
            if (mMaterial == null || mMaterial.mainTexture == null)
            {
                mActivated = false;
                return;
            }

            // For example, a 0..1 range at speed 0.5 takes 2 s; with Y still and loopDelay 0.5 the
            // cycle mDuration is 2.5 s. A zero speed gives that axis a zero duration.
            mDurationX = scrollSpeedX == 0f ? 0f : Mathf.Abs((scrollRangeX.x - scrollRangeX.y) / scrollSpeedX);
            mDurationY = scrollSpeedY == 0f ? 0f : Mathf.Abs((scrollRangeY.x - scrollRangeY.y) / scrollSpeedY);
            mDuration = Mathf.Max(mDurationX, mDurationY) + loopDelay;
        }

        protected virtual void OnEnable()
        {
            Play();
        }

        public void Play()
        {
            if (mMaterial == null || mMaterial.mainTexture == null)
            {
                mActivated = false;
                return;
            }

            mActivated = true;

            // Zero or positive speed starts at range.x and negative speed starts at range.y, so
            // the first move heads into the range.
            mMaterial.mainTextureOffset = new Vector2(scrollSpeedX >= 0f ? scrollRangeX.x : scrollRangeX.y, scrollSpeedY >= 0f ? scrollRangeY.x : scrollRangeY.y);
        }

        void Update()
        {
            if (!mActivated)
                return;

            float deltaTime = Time.deltaTime;

            Vector2 newOffset = mMaterial.mainTextureOffset;

            // During a delay the offset is left where the edge clamp put it; when the delay runs
            // out it snaps back to the start edge before this frame's move.
            if (mDelayLeftTime > 0f)
            {
                mDelayLeftTime -= deltaTime;
                if (mDelayLeftTime > 0f)
                    return;

                //? Reset Forcely
                newOffset.x = scrollSpeedX >= 0f ? scrollRangeX.x : scrollRangeX.y;
                newOffset.y = scrollSpeedY >= 0f ? scrollRangeY.x : scrollRangeY.y;
            }

            if (useGlobalTime && loop)
            {
                // With Time.time 3 and mDuration 2.5 this gives 0.5, putting a 2 s X axis a
                // quarter of the way along. Once globalTime passes an axis's duration, the clamp
                // holds it exactly on the far edge, which the strict checks below don't count as a
                // crossing, so the loopDelay tail plays as a pause.
                float globalTime = Time.time % mDuration;

                if (scrollSpeedX > 0f)
                    newOffset.x = Mathf.Lerp(scrollRangeX.x, scrollRangeX.y, Mathf.Clamp01(globalTime / mDurationX));
                else if (scrollSpeedX < 0f)
                    newOffset.x = Mathf.Lerp(scrollRangeX.x, scrollRangeX.y, 1f - Mathf.Clamp01(globalTime / mDurationX));

                if (scrollSpeedY > 0f)
                    newOffset.y = Mathf.Lerp(scrollRangeY.x, scrollRangeY.y, Mathf.Clamp01(globalTime / mDurationY));
                else if (scrollSpeedY < 0f)
                    newOffset.y = Mathf.Lerp(scrollRangeY.x, scrollRangeY.y, 1f - Mathf.Clamp01(globalTime / mDurationY));
            }
            else
            {
                newOffset.x += scrollSpeedX * Time.deltaTime;
                newOffset.y += scrollSpeedY * Time.deltaTime;
            }

            // Set when either axis passed an edge; the offset is clamped first, so an animation
            // that doesn't loop ends resting on that edge.
            bool totalLooped = false;

            if (newOffset.x < scrollRangeX.x)
            {
                newOffset.x = scrollRangeX.x;
                totalLooped = true;
            }
            else if (newOffset.x > scrollRangeX.y)
            {
                newOffset.x = scrollRangeX.y;
                totalLooped = true;
            }

            if (newOffset.y < scrollRangeY.x)
            {
                newOffset.y = scrollRangeY.x;
                totalLooped = true;
            }
            else if (newOffset.y > scrollRangeY.y)
            {
                newOffset.y = scrollRangeY.y;
                totalLooped = true;
            }

            if (totalLooped)
            {
                if (!loop)
                {
                    mActivated = false;
                }
                else if (loopDelay > 0f)
                    mDelayLeftTime = loopDelay;
                else
                {
                    newOffset.x = scrollSpeedX >= 0f ? scrollRangeX.x : scrollRangeX.y;
                    newOffset.y = scrollSpeedY >= 0f ? scrollRangeY.x : scrollRangeY.y;
                }
            }

            mMaterial.mainTextureOffset = newOffset;
        }
    }
}
