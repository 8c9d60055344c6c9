/*
 * Float-valued containers indexed by int or by an enum, which link to one another as affectors and
 * affectees. Each container holds a ValueOperator, a ValueTimer map keyed by affector, dirty and
 * updating flags, and the affector currently being applied. OnApplyValues receives an affector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
    /// <summary>
    /// None is 0 and AddMultiplied is 5, with values following declaration order.
    /// </summary>
    public enum ValueOperator
    {
        None,
        Add,
        Substract,
        Multiply,
        Divide,
        AddMultiplied,
    }

    public interface IValueContainerBase : IObjectContainerEnumBase<float>
    {
        List<IValueContainerBase> affectees { get; }
        List<IValueContainerBase> affectors { get; }
        
        bool isAffectee { get; set; }

        ValueOperator valueOp { get; }
        Dictionary<IValueContainerBase, ValueTimer> timers { get; }

        bool debug { get; }
        string debugName { get; }

        bool dirty { get; set; }
        bool updating { get; set; }
        IValueContainerBase applyingAffector { get; set; }

        bool HasValue (int enumIndex);
        
        float GetValue (int enumIndex);
        void SetValue (int enumIndex, float value);

        void OnDeserializing ();
        void OnDeserialized ();

        void OnApplyValues(IValueContainerBase affector);
    }

    /// <summary>
    /// The TEnum overloads parallel the int-index ones. Enum types satisfy the struct, IComparable,
    /// IFormattable and IConvertible constraint.
    /// </summary>
    public interface IValueContainerEnum<TEnum> : IValueContainerBase, IObjectContainerEnumBase<float> 
        where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        EnumDelegates<object, float, TEnum> delegates { get; }

        bool HasValue (TEnum enumValue);
        
        float GetValue (TEnum enumValue);
        void SetValue (TEnum enumValue, float value);
    }
}
