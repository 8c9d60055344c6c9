/*
 * UI template bound to one Structure; it notifies observers when the structure changes and
 * forwards clicks to onClickStructure listeners.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIStructure")]
    public class UIStructure : NorneFen.UI.UITemplate
    {
        public EventDelegates1<UIStructure> onClickStructure = new EventDelegates1<UIStructure>();

        private Structure mStructure = null;
        
        [DataObservable]
        public Structure structure 
        {
            get { return mStructure; }
            set
            {
                // Assigning the same structure skips the notification.
                if (mStructure == value)
                    return;

                mStructure = value;
                
                this.UpdateData("structure", structure);
            }
        }

        [DataFunction]
        public virtual void OnClickStructure()
        {
            onClickStructure.Invoke(this);
        }
    }
}
