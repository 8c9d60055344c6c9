/*
 * Data container that stores objects by int index and describes them with an object Type and an
 * enum Type, along with that enum's values, its names and a name-to-int map.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.GDK
{
    public interface IObjectContainerBase : IDataContainer
    {
        Type objectType { get; }
        Type enumType { get; }
        Array enumValues { get; }
        string[] enumNames { get; }
        Dictionary<string, int> enumNameIndexes { get; }

        void Reset();

        object GetObjectByIndex(int index);
        void SetObjectByIndex(int index, object obj);
    }
}
