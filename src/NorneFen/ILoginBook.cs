/*
 * Declares a record of login rewards, read and set one reward at a time, with Save as a separate
 * call.
 */
using UnityEngine;

namespace NorneFen
{
    //============================================================
    public interface ILoginBook
    {
        void Save();
        void SetRewarded(LoginBookRewardBase reward, bool rewarded);
        bool GetRewarded(LoginBookRewardBase reward);
    }
}
