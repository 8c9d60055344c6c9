/*
 * Runs the login step of an auth sequence without starting a login itself. It either logs in
 * waiting users when LoginManager reports hasLoggedIn, or hands off to whichever LoginStarter is
 * registered as topStarter. It then waits until the manager reports a login. Success is read, and
 * logout done, through the same LoginManager singleton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace NorneFen
{
    public class AuthProcess_LoginRef : MonoBehaviour, IAuthProcess
    {
        [SerializeField]
        private bool _isEnabled;
        [SerializeField]
        public bool _needReauth = true; // 로그인 성공했지만 전처리 실패했을 경우 다시 재로그인해서 처리할건지

        #region 'IAuthProcess' Methods
        //
        // 'IAuthProcess' Implementations
        //		
        public virtual IEnumerator ProcessAuthProcess()
        {
            // The instance is read here without a null check, so a LoginManager must exist when
            // the coroutine starts.
            if (ManagerBase<LoginManager>.instance.hasLoggedIn)
            {
                ManagerBase<LoginManager>.instance.LoginWaitingUsers();
            }
            else
            {
                // Polls once per frame until some LoginStarter becomes topStarter, and ends the
                // coroutine early if a login completes in the meantime.
                while (LoginStarter.topStarter == null)
                {
                    if (ManagerBase<LoginManager>.instance && ManagerBase<LoginManager>.instance.isLoggedIn)
                        yield break;
                    
                    yield return null;
                }
                LoginStarter.topStarter.StartLogin();
            }
            // Waits frame by frame until the manager reports isLoggedIn; the loop also ends if the
            // manager instance goes away.
            while (ManagerBase<LoginManager>.instance && !ManagerBase<LoginManager>.instance.isLoggedIn)
                yield return null;
        }
        public virtual void SkipAuthProcess()
        {
            return;
        }
        public virtual void ClearAuthProcess()
        {
            if (ManagerBase<LoginManager>.instance)
                ManagerBase<LoginManager>.instance.LogoutAll();
        }
        #endregion

        #region 'IAuthProcess' Properties
        //
        // 'IAuthProcess' Implementations
        //
        public bool isEnabled
        {
            get { return _isEnabled; }
        }

        public string authProcessName
        {
            get { return "Login"; }
        }

        public bool needReauth
        {
            get { return _needReauth; }
        }

        public bool authSuccess
        {
            get { return !ManagerBase<LoginManager>.instance || ManagerBase<LoginManager>.instance.isLoggedIn; }
        }
        #endregion
    }
}
