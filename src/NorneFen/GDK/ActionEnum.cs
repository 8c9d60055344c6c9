/*
 * Turns an action's enum value into the integer and name the base action exposes. It uses one
 * enum-info object that every action with the same T shares.
 */
using System;

namespace NorneFen.GDK
{
    public abstract class ActionEnum<T> : ActionBase
        where T : struct, IComparable, IFormattable, IConvertible
    {
        private static EnumTypeInfo<T> mEnumInfo = new EnumTypeInfo<T>();

        public abstract T actionType { get; }
        public override EnumInfo enumInfo { get { return mEnumInfo; } }

        /// <summary>
        /// Boxing and then unboxing to int works only when the enum's underlying type is int; any
        /// other underlying type throws InvalidCastException.
        /// </summary>
        public override int actionValue { get { return (int)(object)actionType; } }
        public override string actionName { get { return mEnumInfo.valueToName[actionType]; } }
    }
}
