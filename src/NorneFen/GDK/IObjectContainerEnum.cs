using System;
using NorneFen.Network;
using UnityEngine;

namespace NorneFen.GDK
{
    // The sample enums below stand again, fuller, beside their users in TestAction.cs and
    // TestItemEquipments.cs, which are built; these copies are not.
#if SAMPLE_ENUM_COPIES
    /// <summary>
    /// These are sample enums. TestActionDefault and TestAction share names and values but are
    /// distinct types that need a cast to convert.
    /// </summary>
    public enum TestEquipSlot
    {
        LeftHand,
        RightHand,
        Armor,
    }

    public enum TestActionDefault
    {
        Move,
        Attack,
    }

    public enum TestAction
    {
        Move,
        Attack,
    }
#endif
    
    public interface IObjectContainerEnumBase<TData> : IObjectContainerBase
    {
        TData NewObject();
    }

    public interface IObjectContainerEnum<TData, TEnum> : IObjectContainerEnumBase<TData>
        where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        EnumDelegates<object, TData, TEnum> delegates { get; }

        bool HasObject(TEnum enumValue);
        bool HasObject(int enumIndex);

        TData GetObject(TEnum enumValue);
        TData GetObject(int enumIndex);
        
        void SetObject(TEnum enumValue, TData value);
        void SetObject(int enumIndex, TData value);
    }
}
