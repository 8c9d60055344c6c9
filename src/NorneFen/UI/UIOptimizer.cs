/*
 * Splits a UI hierarchy into two copies for drawing: one holding only Text graphics and one
 * holding every other graphic. Optimize rebuilds both copies from uiRoot and hides uiRoot. Revert
 * destroys the copies and shows uiRoot again. textRoot and nonTextRoot keep the copies between
 * calls, so either method can remove the ones made earlier.
 */
using UnityEngine;
using UnityEngine.UI;

using NorneFen.Util;
using NorneFen.Grid;

namespace NorneFen.UI {
    public class UIOptimizer : MonoBehaviour {
        public GameObject uiRoot;
        public GameObject textRoot;
        public GameObject nonTextRoot;

        [EditorButton("Optimize", "", "", false, 0f, true, true)]
        public bool optimize;
        [EditorButton("Revert", "", "", false, 0f, true, true)]
        public bool revert;

        void DestroyAllGraphicComponents(GameObject go) {
            int len = 0;
            // Repeats passes until the component count stops changing, so components whose removal
            // only succeeds after others are gone get removed on a later pass.
            while (true) {
                var components = go.GetComponents<Component>();
                if (components.Length == len) break;
                for (int i = 0; i < components.Length; i++) {
                    // Keeps layout, Toggler and GridItem components so the stripped object still
                    // holds its place in its parent's layout.
                    if (components[i] is RectTransform || components[i] is LayoutElement || components[i] is LayoutGroup || components[i] is Toggler || components[i] is GridItem)
                        continue;
                    DestroyImmediate(components[i]);
                }
                len = components.Length;
            }
        }

        public void Optimize() {
            if (!uiRoot) return;

            if (textRoot) DestroyImmediate(textRoot);
            if (nonTextRoot) DestroyImmediate(nonTextRoot);

            nonTextRoot = Generic.Instantiate(uiRoot, uiRoot.transform.parent, true);
            nonTextRoot.name = uiRoot.name + "(NonText)";
            nonTextRoot.SetActive(true);
            textRoot = Generic.Instantiate(uiRoot, uiRoot.transform.parent, true);
            textRoot.name = uiRoot.name + "(Text)";
            textRoot.SetActive(true);

            // The order becomes uiRoot, then the non-text copy, then the text copy, so the text is
            // drawn on top of the other graphics.
            nonTextRoot.transform.SetSiblingIndex(uiRoot.transform.GetSiblingIndex() + 1);
            textRoot.transform.SetSiblingIndex(uiRoot.transform.GetSiblingIndex() + 2);

            var childrenNonText = nonTextRoot.GetComponentsInChildren<Graphic>(true);
            foreach (var child in childrenNonText) {
                var text = child as Text;
                if (text) DestroyAllGraphicComponents(text.gameObject);
            }

            var childrenText = textRoot.GetComponentsInChildren<Graphic>(true);
            foreach (var child in childrenText) {
                var text = child as Text;
                if (!text) DestroyAllGraphicComponents(child.gameObject);
            }

            uiRoot.SetActive(false);
        }

        /// <summary>
        /// Leaves both fields null so that a later Optimize starts from a clean state.
        /// </summary>
        public void Revert() {
            if (!uiRoot) return;

            if (textRoot) DestroyImmediate(textRoot);
            textRoot = null;
            if (nonTextRoot) DestroyImmediate(nonTextRoot);
            nonTextRoot = null;

            uiRoot.SetActive(true);
        }
    }
}
