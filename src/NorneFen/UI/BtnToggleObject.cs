/*
 * Changes the active state of a list of GameObjects and the enabled state of a list of behaviours
 * on each click, using one shared action. Toggle flips each entry, Disable turns each off and
 * Enable turns each on. GameObjects are handled before components, and empty slots in either array
 * are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace NorneFen.UI {
    //================================================================================
    // BtnToggleObject
    // ToggleButton
    //================================================================================
    [AddComponentMenu("NorneFen/NorneFen.UI.BtnToggleObject")]
    public class BtnToggleObject : ButtonBase {
        /// <summary>
        /// Toggle works from each entry's own state, so entries that start mixed stay mixed after a
        /// click. Disable and Enable drive every entry to the same state.
        /// </summary>
        public enum ActionType {
            Toggle,
            Disable,
            Enable,
        }

        public ActionType actionType;
        public GameObject[] gameObjects = new GameObject[0];
        /// <summary>
        /// The array holds MonoBehaviour rather than Component because the click reads and sets
        /// enabled, which a plain Component lacks.
        /// </summary>
        [ComponentSelector(typeof(Component))] public MonoBehaviour[] components = new MonoBehaviour[0];

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected override void _OnPointerClick(PointerEventData eventData) {
            for (int i=0; i<gameObjects.Length; ++i) {
                GameObject gameObject = gameObjects[i];
                if (!gameObject) {
                    continue;
                }
                // customized
                switch (actionType) {
                    case ActionType.Toggle: {
                            // activeSelf is the object's own flag, not whether a parent hides it,
                            // so an object under an inactive parent still flips.
                            gameObject.SetActive(!gameObject.activeSelf);
                        }
                        break;
                    case ActionType.Disable: {
                            if (gameObject.activeSelf) {
                                gameObject.SetActive(false);
                            }
                        }
                        break;
                    case ActionType.Enable: {
                            if (!gameObject.activeSelf) {
                                gameObject.SetActive(true);
                            }
                        }
                        break;
                }
            }

            for (int i=0; i<components.Length; ++i) {
                var component = components[i];
                if (!component) {
                    continue;
                }
                // customized
                switch (actionType) {
                    case ActionType.Toggle: {
                            // On a component, Toggle flips only enabled; the component's
                            // GameObject keeps its active state.
                            component.enabled = !component.enabled;
                        }
                        break;
                    case ActionType.Disable: {
                            if (component.enabled) {
                                component.enabled = false;
                            }
                        }
                        break;
                    case ActionType.Enable: {
                            if (!component.enabled) {
                                component.enabled = true;
                            }
                        }
                        break;
                }
            }
        }
    }
}
