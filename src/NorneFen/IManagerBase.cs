/*
 * Declares a manager with a post-awake hook, admin drawing hooks and four restart phases. Each
 * phase is an IEnumerator that a caller can step through or yield on. The interface itself fixes
 * no order among the phases.
 */
using UnityEngine;
using System.Collections;

namespace NorneFen
{
    //============================================================
    public interface IManagerBase
    {
        bool hasAdminContent { get; }
        void OnPostAwake();
        IEnumerator _ProcessRestart_PrepareSerialization();
        IEnumerator _ProcessRestart_Serialize();
        IEnumerator _ProcessRestart_EndSession();
        IEnumerator _ProcessRestart_StartSession();
        void OnDrawAdmin();
        void OnDrawAdminHeader();
    }
}
