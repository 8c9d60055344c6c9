/*
 * Abstract component bases for containers that hold one object per enum value. The outer base
 * declares the enum metadata and the index-based access. The generic base fixes objectType to
 * TData and offers NewObject, Awake and Update as virtual hooks that do nothing here.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace NorneFen.GDK
{
    [ExecuteInEditMode]
    public abstract class ObjectContainerBase_M : DataContainer, IObjectContainerBase
    {
        public abstract Type objectType { get; }
        
        public abstract Type enumType { get; }
        public abstract Array enumValues { get; }
        public abstract string[] enumNames { get; }
        public abstract Dictionary<string, int> enumNameIndexes { get; }
        
        public abstract void Reset();
        public abstract object GetObjectByIndex(int index);
        public abstract void SetObjectByIndex(int index, object obj);
    }

    public abstract class ObjectContainerEnumBase_M<TData> : ObjectContainerBase_M, IObjectContainerEnumBase<TData>
    {
        public override Type objectType { get { return typeof(TData); } }
        
        public virtual TData NewObject()
        {
            // Returns default(TData), which is null for reference types; override to supply a real
            // object.
            return default;
        }
        
        protected virtual void Awake()
        {
        }
        
        protected virtual void Update()
        {
        }
    }
}
