/*
 * Compares by reference identity, so a pooled object matches only itself, whatever equality T
 * defines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    #region ObjectPoolComparer

    public class ObjectPoolComparer<T> : IEqualityComparer<T> where T : class, new()
    {
        public bool Equals(T x, T y) { return object.ReferenceEquals(x, y); }

        public int GetHashCode(T obj) { return obj == null ? 0 : obj.GetHashCode(); }
    }

    #endregion
}
