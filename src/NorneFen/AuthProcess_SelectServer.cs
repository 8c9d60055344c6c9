/*
 * Implements an authentication step for server selection that, apart from a debug log, does no
 * work: running it marks the step successful, skipping changes nothing, and clearing resets the
 * flag so it reads false until the next run.
 */
using UnityEngine;
using System.Collections;
using TORRILIO;

namespace NorneFen
{

    public class AuthProcess_SelectServer : DataContainer, IAuthProcess
    {
        public static bool forceShowSelectServer = false;

        [SerializeField]
        private bool _isEnabled;
        public bool isEnabled { get { return _isEnabled; } }

        #region Implement IAuthProcess
        public string authProcessName
        {
            get { return "SelectServer"; }
        }

        public bool needReauth
        {
            get { return true; }
        }

        public bool authSuccess
        {
            get;
            private set;
        }

        public virtual IEnumerator ProcessAuthProcess()
        {
            if (AppManager.debugMode)
                LogMon.Log("<color=#0000ff>AuthProcess_SelectServer.ProcessAuthProcess() : </color>");

            // Success is set before the immediate yield break, so a caller driving this coroutine
            // sees authSuccess true after its first MoveNext.
            authSuccess = true;
            yield break;
        }

        public virtual void SkipAuthProcess()
        {
        }

        public virtual void ClearAuthProcess()
        {
            authSuccess = false;
        }
        #endregion
    }
}
