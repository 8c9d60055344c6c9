/*
 * Abstract row of dot images cloned from a hidden template, plus an optional thumb that a subclass
 * places along the row using a 0..1 value from _alpha. SetDotCount destroys the old dots, clones
 * new ones through ObjectCacheManager, spaces them across dotsSize and calls Refresh, which moves
 * the thumb. Subclasses extend Refresh to colour the dots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI {
    public abstract class ImageDots : MonoBehaviour {
        public Image imageTemplate;
        public Transform thumb;
        public Sprite onSprite, offSprite;

        public float dotsSize = 100f;

        public List<Image> images = new List<Image>();
        public Color onColor = Color.white, offColor = Color.black;

        public int dotCount {
            get { return images.Count; }
            set { SetDotCount(value); }
        }

        public abstract float _alpha { get; }

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected virtual void Awake() {
            // The template is hidden so it never shows as a dot; each clone is switched on after
            // cloning.
            if (imageTemplate)
                imageTemplate.gameObject.SetActive(false);

            Refresh();
        }

        protected virtual void OnDestroy() {
            SetDotCount(0);
        }

        public virtual void Refresh() {
            if (thumb)
                thumb.position = GetAlphaPosition(_alpha);
        }

        public Vector3 GetAlphaPosition(float value) {
            if (images.Count == 0)
                return Vector3.zero;

            // The value picks a point between two neighbouring dots. With 5 dots and 0.6, the
            // index is 2.4, so the thumb sits 40% of the way from dot 2 to dot 3. Out-of-range
            // values stop at the end dots, because both indices are clamped and Vector3.Lerp
            // clamps its weight.
            float dotIdxAlpha = value * (images.Count - 1);
            int dotIdx1 = Mathf.Clamp(Mathf.FloorToInt(dotIdxAlpha), 0, images.Count - 1);
            int dotIdx2 = Mathf.Clamp(Mathf.CeilToInt(dotIdxAlpha), 0, images.Count - 1);
            float alpha = dotIdxAlpha - dotIdx1;

            return Vector3.Lerp(images[dotIdx1].transform.position, images[dotIdx2].transform.position, alpha);
        }

        public void SetDotCount(int count) {
            if (!imageTemplate)
                return;

            // Every call rebuilds the row, even when the count is unchanged; null entries are
            // skipped.
            foreach (var image in images) {
                if (!image)
                    continue;
                UIManager.Destroy(image.gameObject);
            }
            images.Clear();
            for (int i = 0; i < count; ++i) {
                var image = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<Image>(imageTemplate);
                image.gameObject.SetActive(true);

                var local = image.transform.localPosition;
                // Spreads dots evenly across dotsSize around the template position; 3 dots of size
                // 100 sit at -50, 0 and 50. A single dot stays at the template position.
                if (count > 1)
                    local.x = (local.x - dotsSize / 2f) + (i * dotsSize / (count - 1));
                image.transform.localPosition = local;

                images.Add(image);
            }
            Refresh();
        }
    }
}
