/*
 * Declares an authentication step as an observable data container. ProcessAuthProcess returns an
 * IEnumerator, so a caller can step through it like a Unity coroutine and then read authSuccess
 * and needReauth.
 */
using UnityEngine;

namespace NorneFen
{
    //============================================================
    public interface IAuthProcess : IDataContainer
    {
        bool isEnabled { get; }
        [DataObservable]
        string authProcessName { get; }
        bool needReauth { get; }
        bool authSuccess { get; }
        System.Collections.IEnumerator ProcessAuthProcess();
        void SkipAuthProcess();
        void ClearAuthProcess();
    }
}
