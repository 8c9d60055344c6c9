/*
 * Turns a target transform by dragging. Pointer down reads the target's current angles into a
 * signed range. Each drag step adds screen-scaled pitch and yaw, clamped to limits, and pointer up
 * ends the drag. Three events report the start, each step and the end. Start fires on the first
 * drag step, not on pointer down, and end fires only if a drag happened.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace NorneFen.UI {
    //================================================================================
    // RotationDragger
    // 回転設定用ドラッガー
    //================================================================================
    [AddComponentMenu("NorneFen/NorneFen.UI.RotationDragger")]
    public class RotationDragger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {
        //------------------------------------------------------------
        // Variable
        //------------------------------------------------------------
        public Transform rotator;

        public EventDelegates2<RotationDragger, PointerEventData> onDragStart = new EventDelegates2<RotationDragger, PointerEventData>();
        public EventDelegates2<RotationDragger, PointerEventData> onDrag = new EventDelegates2<RotationDragger, PointerEventData>();
        public EventDelegates2<RotationDragger, PointerEventData> onDragEnd = new EventDelegates2<RotationDragger, PointerEventData>();

        /// <summary>
        /// Degrees of turn for a drag across the full screen. x scales vertical motion against
        /// Screen.height into pitch, and y scales horizontal motion against Screen.width into yaw.
        /// </summary>
        public Vector2 draggerViewportScale = new Vector2(180, 180);
        public Vector2 draggerYaw = new Vector2(-90f, 90f);
        public Vector2 draggerPitch = new Vector2(0f, 70f);
        public Vector2 initAngle = new Vector2(15f, 0f);

        bool mIsDragging = false;
        Vector3 mCurrentAngle = new Vector2();
        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        public virtual void OnPointerDown(PointerEventData eventData) {
            mIsDragging = false;
            mCurrentAngle = rotator ? rotator.localRotation.eulerAngles : Vector3.zero;

            if (EventSystem.current) {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            // Euler angles come back in 0..360, so values over 180 are shifted to negatives before
            // clamping. For example, 350 becomes -10, which fits a range such as -90..90.
            if (mCurrentAngle.x > 180f) {
                mCurrentAngle.x -= 360f;
            }
            if (mCurrentAngle.y > 180f) {
                mCurrentAngle.y -= 360f;
            }
        }
        protected virtual void OnPointerUp(Vector2 mapPoint, Vector3 worldPosition) {

        }
        public virtual void OnPointerUp(PointerEventData eventData) {

            if (!mIsDragging)
                return;

            mIsDragging = false;
            onDragEnd.Invoke(this, eventData);

            // Cleared after a drag; the next pointer down reads the angles from the rotator again.
            mCurrentAngle = Vector2.zero;
        }
        public virtual void OnDrag(PointerEventData eventData) {

            if (!mIsDragging) {
                mIsDragging = true;
                onDragStart.Invoke(this, eventData);
            }
            onDrag.Invoke(this, eventData);


            if (rotator) {
                // Dragging up lowers pitch. With scale 180 on a 1080-pixel-tall screen, a 60-pixel
                // upward drag subtracts 10 degrees before clamping to draggerPitch.
                mCurrentAngle = new Vector3(
                    Mathf.Clamp(mCurrentAngle.x - eventData.delta.y * draggerViewportScale.x / Screen.height, draggerPitch.x, draggerPitch.y )  //Pitch
                    , Mathf.Clamp(mCurrentAngle.y + eventData.delta.x * draggerViewportScale.y / Screen.width, draggerYaw.x, draggerYaw.y) // Yaw
                    , 0f);
                // Yaw around up is composed outside pitch around right, and z stays zero, so no
                // roll builds up.
                rotator.localRotation = Quaternion.Euler(Vector3.up * mCurrentAngle.y) * Quaternion.Euler(Vector3.right * mCurrentAngle.x);
            }
        }

    }
}
