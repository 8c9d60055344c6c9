using System;

namespace NorneFen
{
    // 反射收集時使用
    [AttributeUsage(AttributeTargets.Method)]
    public class DataFunctionAttribute : System.Attribute
    {
    }
}
