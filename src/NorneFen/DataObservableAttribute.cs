using System;

namespace NorneFen
{
    // 統一標記可觀察的類型
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DataObservableAttribute : System.Attribute
    {
    }
}
