using System;
using UnityEngine;
using NorneFen.SchemaBuilder;
using Spine.Unity;

namespace NorneFen.GDK
{
    //! Ability Class
    [System.Serializable]
    public class AbilityBase
    {

    }
}
