/*
 * Declares object pools that hand objects out through NewObject and take them back through Return,
 * and report their counts. IObjectArrayPool adds a settable array length.
 */
using UnityEngine;
using System;

namespace NorneFen
{
    //============================================================
    public interface IObjectArrayPool : IObjectPool
    {
        int arrayLength { get; set; }
    }

    //============================================================
    public interface IObjectPool
    {
        Type objectType { get; }
        int totalObjectCount { get; }
        int instancedCount { get; }
        bool isAdminOpened { get; set; }

        /// <summary>
        /// The default of int.MaxValue is compiled into each call that leaves out maxUseTime.
        /// </summary>
        object NewObject(int maxUseTime = int.MaxValue);
        object _NewInstance();
        void Return(object obj);
        void DrawAdmin();
        void Clear();
    }
}
