/*
 * Holds a hidden PopupMessage template and spawns playing copies of it, using the given message as
 * a localization key first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI {
    //================================================================================
    // PopupMessageContainer
    //================================================================================
    public class PopupMessageContainer : MonoBehaviour {
        public PopupMessage popupMessage;
        public string popupType = string.Empty;

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected virtual void Awake() {
            // The template is hidden so only the clones appear; PlayClone switches each clone on.
            if (popupMessage) {
                popupMessage.gameObject.SetActive(false);
            }
        }

        //------------------------------------------------------------
        // public function
        //------------------------------------------------------------
        public PopupMessage AddPopupMessage(string message) {
            // Passing -1 keeps the template's duration, because PlayClone applies only
            // non-negative durations.
            return AddPopupMessage(message, -1f);
        }
        public PopupMessage AddPopupMessage(string message, float duration) {
            if (!popupMessage) {
                return null;
            }
            // Clones get no parent here, and the translated text replaces the clone's message.
            return popupMessage.PlayClone(LocalizationManager.instance.Get(message), null, duration);
        }
    }
}
