using UnityEngine;
using System;

namespace NorneFen.GDK
{
    /// <summary>
    /// Runs in edit mode so the container can be filled and checked without entering play mode.
    /// </summary>
    [ExecuteInEditMode]
    public abstract class ActionSetEnum<TEnum> : ObjectContainerEnum_M<ActionBase, TEnum> where TEnum : struct, IComparable, IFormattable, IConvertible
    {
    }
}
