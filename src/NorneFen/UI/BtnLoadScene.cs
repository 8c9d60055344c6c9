/*
 * Loads a named Unity scene on click, either synchronously or asynchronously, and either replacing
 * the open scenes or adding to them, as the two flags choose.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

namespace NorneFen.UI {
    [AddComponentMenu("NorneFen/NorneFen.UI.BtnLoadScene")]
    public class BtnLoadScene : ButtonBase {
        [SceneLevelAttribute] public string unityScene;
        public bool async;
        public bool additive;

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected override void _OnPointerClick(PointerEventData eventData) {
            // An empty scene name makes the click do nothing. The async operation is not kept, so
            // nothing here waits for the load.
            if (!string.IsNullOrEmpty(unityScene)) {
                if (async) {
                    SceneManager.LoadSceneAsync(unityScene, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);

                } else {
                    SceneManager.LoadScene(unityScene, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                }
            }
        }
    }
}
