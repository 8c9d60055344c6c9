using System;
using UnityEngine;

namespace NorneFen.GDK
{
    //! Ability Class
    [System.Serializable]
    public class AbilityBase
    {

    }
}
