/*
 * Empty Unity property attribute that can only be put on fields.
 */
using System;

namespace NorneFen
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DataFunctionNameAttribute : UnityEngine.PropertyAttribute
    {
    }
}
