/*
 * Runs the login step of an auth sequence by yielding to the ProcessLogin coroutine inherited from
 * LoginStarter, and reads the result from the LoginManager singleton. Clearing logs out all users
 * through that manager, and skipping does nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace NorneFen
{
	public class AuthProcess_Login : LoginStarter, IAuthProcess
	{
		[SerializeField]
		private bool							_isEnabled;
		[SerializeField]
        public bool _needReauth = true; // 로그인 성공했지만 전처리 실패했을 경우 다시 재로그인해서 처리할건지
		#region 'IAuthProcess' Methods
		//
		// 'IAuthProcess' Implementations
		//
		public virtual IEnumerator ProcessAuthProcess()
		{
			yield return ProcessLogin();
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
			// Returns true when no LoginManager instance exists, as well as when the instance
			// reports isLoggedIn.
			get { return !ManagerBase<LoginManager>.instance || ManagerBase<LoginManager>.instance.isLoggedIn; }
		}
        #endregion
    }
}
