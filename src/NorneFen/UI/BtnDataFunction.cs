/*
 * Turns pointer events on a UI element into calls of the inherited data function, with the action
 * field choosing which single event triggers the call. OnPointerDown sets the press state and
 * OnPointerUp clears it. Update polls that state to detect a hold, which triggers the Hold action
 * and swallows the Click that follows.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace NorneFen.UI
{
    [AddComponentMenu("NorneFen/NorneFen.UI.BtnDataFunction")]
    public class BtnDataFunction : CallDataFunction, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
        public enum Action {
            None,
            Click,
            Down,
            Up,
            Enter,
            Exit,
            Hold,
        }

        public bool debug;
        public Action action = Action.Click;
        public float holdTime = 1.5f;

        private bool mIsPressed;
        /// <summary>
        /// -1 means not pressed; otherwise the value is the unscaled time at which the press began.
        /// </summary>
        private float mPressedTime = -1f;
        /// <summary>
        /// Set once per press when the hold threshold passes, and cleared by the next click or
        /// press.
        /// </summary>
        private bool mIsHold;

        #region Pointer Callback

        public void OnPointerDown(PointerEventData eventData)
        {
            if(debug) {
                LogMon.Log("BtnDataFunction.OnPointerDown() : " + name, this);
            }

            if (action == Action.Down) {
                if(EventSystem.current)
                    EventSystem.current.SetSelectedGameObject( gameObject, eventData );
                
                InvokeDataFunction();
            }

            mIsPressed = true;
            // A new press starts a fresh hold check, even if an earlier press was released without
            // a click.
            mIsHold = false;
            mPressedTime = Time.unscaledTime;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if(debug) {
                LogMon.Log("BtnDataFunction.OnPointerUp() : " + name, this);
            }

            if (action == Action.Up) {
                InvokeDataFunction();
            }

            mIsPressed = false;
            mPressedTime = -1;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if(debug) {
                LogMon.Log("BtnDataFunction.OnPointerClick() : " + name, this);
            }

            // After a hold, the release click is ignored so a Click button does not also fire.
            if (! mIsHold && action == Action.Click) {
                InvokeDataFunction();
            }

            mIsHold = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if(debug) {
                LogMon.Log("BtnDataFunction.OnPointerEnter() : " + name, this);
            }

            if (action == Action.Enter) {
                InvokeDataFunction();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if(debug) {
                LogMon.Log("BtnDataFunction.OnPointerExit() : " + name, this);
            }

            if (action == Action.Exit) {
                InvokeDataFunction();
            }
        }

        #endregion

        protected virtual void Update()
        {
            // Unscaled time keeps the threshold working while Time.timeScale is 0. With holdTime
            // 1.5 and a press at 10.0, the first Update at or after 11.5 marks the hold, and
            // mIsHold stops it from firing again for the same press.
            if (! mIsHold && mIsPressed && (Time.unscaledTime - mPressedTime) >= holdTime)
            {
                if(debug) {
                    LogMon.Log("BtnDataFunction.Update() : Hold " + name, this);
                }

                mIsHold = true;

                if (action == Action.Hold) {
                    InvokeDataFunction();
                }
            }
        }
    }
}
