/*
 * Base for clickable UI parts. It routes clicks to a _OnPointerClick hook and to the onClickButton
 * event, and exposes selection, name and sprite as observable data. When a Unity Button is linked,
 * or found on the same object in Awake, its onClick drives OnClickButton and raw pointer clicks
 * are ignored. Without a Button, OnPointerClick does the work, so each click is handled once.
 * Pointer down selects this object in the EventSystem before calling _OnPointerDown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace NorneFen.UI {
    //================================================================================
    // ButtonBase
    //================================================================================
    [AddComponentMenu("NorneFen/NorneFen.UI.ButtonBase")]
    public class ButtonBase : DataContainer, IPointerClickHandler, IPointerDownHandler {
        public Button button;

        public EventDelegates1<ButtonBase> onClickButton = new EventDelegates1<ButtonBase>();

        bool mIsSelected = true;
        string mButtonName;
        Sprite mButtonSprite;

        public object userData;

        [DataObservable] public bool isSelected {
            get { return mIsSelected; }
            set { this.CheckUpdateData("isSelected", ref mIsSelected, value); }
        }
        [DataObservable] public string buttonName {
            get { return mButtonName; }
            set { this.CheckUpdateData("buttonName", ref mButtonName, value); }
        }
        [DataObservable] public Sprite buttonSprite {
            get { return mButtonSprite; }
            set { this.CheckUpdateData("buttonSprite", ref mButtonSprite, value); }
        }

        //------------------------------------------------------------
        // Unity Functions
        //------------------------------------------------------------
        protected virtual void Awake() {
            if (!button) {
                button = GetComponent<Button>();
            }
            if (button) {
                // The listener is added only here, so a Button assigned after Awake does not reach
                // OnClickButton.
                button.onClick.AddListener(OnClickButton);
            }
        }
        
        protected virtual void _OnPointerDown(PointerEventData eventData) {}
        public void OnPointerDown(PointerEventData eventData) {
            // A linked Button that is inactive or disabled blocks this event, as it also does in
            // OnPointerClick and OnClickButton.
            if (button && !button.isActiveAndEnabled) {
                return;
            }
            if (isActiveAndEnabled) {
                if (EventSystem.current) {
                    EventSystem.current.SetSelectedGameObject(gameObject, eventData);
                }
                _OnPointerDown(eventData);
            }
        }

        protected virtual void _OnPointerClick(PointerEventData eventData) {}
        public void OnPointerClick(PointerEventData eventData) {
            if (button && !button.isActiveAndEnabled) {
                return;
            }

            if (!button) {
                _OnPointerClick(eventData);
                onClickButton.Invoke(this);
            }
        }
        [DataFunction]
        public void OnClickButton() {
            if (button && !button.isActiveAndEnabled) {
                return;
            }

            // The hook gets null here because Button.onClick carries no pointer data, so overrides
            // must not rely on eventData.
            _OnPointerClick(null);
            onClickButton.Invoke(this);
        }
    }
}
