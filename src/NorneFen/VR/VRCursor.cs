using UnityEngine;

namespace NorneFen.VR
{
	/// <summary>
	/// gaze 역할을 해줄 클래스
	/// </summary>
	public class VRCursor : DataContainer
	{
		/// <summary>
		/// 눈에 보이는 오브젝트에 대한 프로퍼티
		/// </summary>
		public GameObject vrObject
        {
            get { return mVrObject; }
            set
            {
                // Setting the same object again does nothing, so LookOn and LookOff fire only on a
                // change.
                if ( mVrObject == value ) return;

                mVrObject = value;

                // Unity's destroyed-object check makes a destroyed object count as none.
                if ( mVrObject ) LookOn();
                else LookOff();

                // Observers are told after LookOn or LookOff has run.
                this.UpdateData( "hitVrObject", hitVrObject );
            }
        }

        /// <summary>
        /// 눈에 보이는 오브젝트가 존재하는지 여부
        /// </summary>
		[DataObservable]
        public bool hitVrObject { get { return vrObject; } }

        /// <summary>
        /// 충돌한 collider 에 대한 프로퍼티
        /// </summary>
        public Collider hitCollider
        {
			get { return mHitCollider; }
            set
            {
                // Unlike vrObject there is no equality check, so every assignment notifies
                // observers, even with the same collider.
                mHitCollider = value;

                this.UpdateData( "hitObject", hitObject );
            }
        }

        /// <summary>
        /// 충돌한 콜라이더 가 존제 하는지
        /// </summary>
		[DataObservable]
        public bool hitObject { get { return hitCollider; } }

        /// <summary>
        /// 커서 오브젝트에 대한 프로퍼티
        /// </summary>
		public Transform cursorObject;
		/// <summary>
		/// 툴팁 표시에 대한 RectTransform
		/// </summary>
		public RectTransform tooltipParent;

		/// <summary>
		/// Override point called when a new object comes into view, including switching straight
		/// from one object to another.
		/// </summary>
		protected virtual void LookOn()
		{
		}

		protected virtual void LookOff()
		{
		}

		private GameObject mVrObject;
		private Collider mHitCollider;
	}
}
