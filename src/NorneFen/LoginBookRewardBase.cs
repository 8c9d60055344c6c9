/*
 * Base for a login-book reward. rewarded is stored by the owning loginBook, while receivable and
 * receiveEffect live only in memory and are not serialized. ReceiveReward lets a subclass grant
 * the reward through OnReceiveReward, then marks it taken, saves the book and pushes the change
 * through UpdateData.
 */
using UnityEngine;
using System;

namespace NorneFen
{
    //-----------------------------------
    // LoginBookRewardBase
    //-----------------------------------
    [Serializable]
    public abstract class LoginBookRewardBase : IDataContainer
    {
        public ILoginBook loginBook;
        
        [DataObservable]
        public int count;
        
        [NonSerialized]
        [DataObservable]
        public bool receivable;

        [NonSerialized]
        [DataObservable]
        public bool receiveEffect;

        [DataObservable]
        public bool rewarded
        {
            get { return loginBook == null ? false : loginBook.GetRewarded(this); }
            set 
            {
                if(loginBook != null)
                    loginBook.SetRewarded(this, value);
            }
        }

        protected virtual void OnReset()
        {

        }

        public bool ReceiveReward()
        {
            // Returns false without calling the subclass when the reward is already taken or not
            // receivable. With no loginBook, rewarded cannot be stored and reads false, so
            // ReceiveReward returns false even when OnReceiveReward succeeds.
            if(rewarded || !receivable)
                return false;
           

            rewarded = OnReceiveReward();
            if(rewarded)
            {
                receivable = false;
                receiveEffect = true;
                if(loginBook != null)
                    loginBook.Save();
            }

            this.UpdateData();
            return rewarded; 
        }
        
        public void Reset()
        {
            OnReset();
            rewarded = false;
        }

        protected abstract bool OnReceiveReward();
    }
}
